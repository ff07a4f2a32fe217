/*
 * Declares the security token enum, a set of short codes of the same size, and SerialEnum, which
 * groups product ids, product option values and feature bit masks. SecurityToken and
 * SecurityTokenAbbrev both have fourteen members with implicit values 0 to 13, so casting one to
 * the other through int pairs members by position. Most feature members carry
 * SerialManager.SerialEnumInfo with an image file name and two flags.
 */
namespace Flow.Common
{
    public enum SecurityToken
    {
        AllUsers,
        UniqueUser,
        ManagePromos,
        Reports,
        ContentViewer,
        ContentAdministrator,
        ProductionControl,
        PlayerScheduler,
        SystemAdministrator,
        SetElected,
        ExtendedControl,
        EditInsight,
        EditPlaylists,
        ContentEditor
    }

    /// <summary>
    /// Reordering or inserting a member here or in SecurityToken shifts the implicit values and
    /// breaks any position-based pairing between the two.
    /// </summary>
    public enum SecurityTokenAbbrev
    {
        ALLUSR,
        UNIQUSR,
        PROMOS,
        REPRTS,
        INFVEW,
        INFADM,
        PRODUC,
        PLAYER,
        SYSADM,
        ELECT,
        INFCTRL,
        INSGHT,
        PLAYLST,
        INFEDIT
    }
}

namespace Flow.Common
{
    public static class SerialEnum
    {
        /// <summary>
        /// Product ids are explicit and not contiguous (S = 19, B = 2, E = 5), so their values must
        /// not be treated as indexes or a range.
        /// </summary>
        public enum Product
        {
            [System.ComponentModel.Description("Super Ticker")]
            S = 19,
            [System.ComponentModel.Description("Talmevia")]
            B = 2,
            [System.ComponentModel.Description("Elector")]
            E = 5,
        }

        /// <summary>
        /// Option values are single bits (2, 4, 8) and can be combined with bitwise OR, for example
        /// ST2 | Versio = 10; bit 0 is unused in each options enum.
        /// </summary>
        public enum ST2Options
        {
            ST2 = 2,
            XPressionTickIt = 4,
            Versio = 8,
        }

        public enum ElectorOptions
        {
            Elector = 2,
            ElectIt = 4,
            Versio = 8,
        }

        public enum TalmeviaOptions
        {
            Talmevia = 2,
            XPressionBrandIt = 4,
        }

        /// <summary>
        /// Promos through Stories each own one bit (1 to 128), and Query owns bit 8 (256).
        /// </summary>
        public enum ST2Features
        {
            [SerialManager.SerialEnumInfo("promos.png", true, true)]
            Promos = (1 << 0),
            [SerialManager.SerialEnumInfo("closing.png", true, true)]
            Closings = (1 << 1),
            [SerialManager.SerialEnumInfo("networked.png", false, false)]
            NetworkedPlayerSupport = (1 << 2),
            [SerialManager.SerialEnumInfo("financials.png", true, true)]
            Financials = (1 << 3),
            [SerialManager.SerialEnumInfo("sports.png", true, true)]
            Scores = (1 << 4),
            [SerialManager.SerialEnumInfo("weather.png", true, true)]
            Weather = (1 << 5),
            [SerialManager.SerialEnumInfo("social_media.png", true, true)]
            SocialMedia = (1 << 6),
            [SerialManager.SerialEnumInfo("stories.png", true, true)]
            Stories = (1 << 7),
            /// <summary>
            /// From Traffic to Events each value is bit 7 plus one lower bit, so they overlap the
            /// single-bit members: Traffic is 128 | 1 = 129, which also passes a mask test for
            /// Promos (1) and for Stories (128); only an equality test tells them apart.
            /// </summary>
            [SerialManager.SerialEnumInfo("traffic.png", true, true)]
            Traffic = (1 << 7) | (1 << 0),
            [SerialManager.SerialEnumInfo("st_map.png", true, true)]
            Community = (1 << 7) | (1 << 1),
            [SerialManager.SerialEnumInfo("alerts.png", true, true)]
            Alerts = (1 << 7) | (1 << 2),
            [SerialManager.SerialEnumInfo("blade.png", true, true)]
            BLADE = (1 << 7) | (1 << 3),
            [SerialManager.SerialEnumInfo("elections.png", true, true)]
            Elections = (1 << 7) | (1 << 4),
            [SerialManager.SerialEnumInfo("rundown.png", true, true)]
            Broadcast = (1 << 7) | (1 << 5),
            [SerialManager.SerialEnumInfo("events.png", true, true)]
            Events = (1 << 7) | (1 << 6),
            [SerialManager.SerialEnumInfo("query.png", true, true)]
            Query = (1 << 8)
        }
        public enum ElectorFeatures
        {
            Electing = (1 << 0),
            Voting = (1 << 1),
            Republicans = (1 << 2),
            Democrats = (1 << 3)
        }
        public enum TalmeviaFeatures
        {
            [SerialManager.SerialEnumInfo("Bug.png", true, true)]
            Bug = (1 << 0),
            [SerialManager.SerialEnumInfo("NextUp.png", true, true)]
            NextUp = (1 << 1),
            [SerialManager.SerialEnumInfo("Program.png", false, true)]
            Program = (1 << 2),
            [SerialManager.SerialEnumInfo("Bumper.png", true, true)]
            Bumper = (1 << 3),
            [SerialManager.SerialEnumInfo("Snipe.png", true, true)]
            Snipe = (1 << 4),
            [SerialManager.SerialEnumInfo("TimedSnipe.png", true, true)]
            TimedSnipe = (1 << 5),
            [SerialManager.SerialEnumInfo("blade.png", true, true)]
            BLADE = (1 << 6),
            [SerialManager.SerialEnumInfo("", false, false)]
            NetworkedPlayerSupport = (1 << 7)
        }
    }
}
