/*
 * Holds one named preference setting of a product: its current value, an optional default, a
 * user-facing label, a description and an integer range. It can also render itself as an HTML
 * fragment for display. The three constructors chain into each other, so each one adds fields on
 * top of the basic one.
 */
namespace Flow.Common
{
    public class PreferencesItem
    {
        public string ProductName { get; set; } // I.E. SAF
        public string Name { get; set; }
        public object PrefValue { get; set; }
        public object DefaultPrefValue { get; set; }
        public string UserName { get; set; }
        public string Description { get; set; }
        // will we display it to user
        public bool UserModifiable { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public bool External { get; set; }

        /// <summary>
        /// Sets only the identifying fields and the value. UserName, DefaultPrefValue and
        /// Description stay null, and MinValue and MaxValue stay 0.
        /// </summary>
        public PreferencesItem(string productNameIn, string nameIn, object valueIn, bool userModifiableIn, bool externalIn=false)
        {
            ProductName = productNameIn;
            Name = nameIn;
            PrefValue = valueIn;
            UserModifiable = userModifiableIn;
            External = externalIn;
        }

        /// <summary>
        /// Runs the basic constructor first, then adds the label, the default and the description.
        /// </summary>
        public PreferencesItem(string productNameIn, string nameIn, object valueIn, bool userModifiableIn, string userNameIn, object defaultValueIn, string descIn, bool externalIn = false)
            : this(productNameIn, nameIn, valueIn, userModifiableIn, externalIn)
        {
            UserName = userNameIn;
            DefaultPrefValue = defaultValueIn;
            Description = descIn;
        }

        /// <summary>
        /// Builds on the descriptive constructor and adds the allowed range. It is the only
        /// constructor that sets MinValue and MaxValue.
        /// </summary>
        public PreferencesItem(string productNameIn, string nameIn, object valueIn, bool userModifiableIn, string userNameIn, object defaultValueIn, string descIn, int minValueIn, int maxValueIn, bool externalIn = false)
            : this(productNameIn, nameIn, valueIn, userModifiableIn, userNameIn, defaultValueIn, descIn, externalIn)
        {
            this.MinValue = minValueIn;
            this.MaxValue = maxValueIn;
        }

        public override string ToString()
        {
            // The format indexes are out of order so that ProductName ({7}) prints first and
            // External ({8}) prints last. Each field ends in "<br />", so the result is meant for
            // HTML output.
            return
                string.Format(
                    "PRODUCT | {7}<br /> NAME | {0}<br />VAL | {1}<br />USER DEF | {2}<br />DESC | {3}<br />MODIF? | {4}<br />MIN VAL | {5}<br />MAX VAL | {6}<br />EXTERNAL EXPORT | {8}<br />",
                    Name, PrefValue, UserName, Description, UserModifiable, MinValue, MaxValue, ProductName, External);
        }

    } // end class

} // end namespace Flow.Common
