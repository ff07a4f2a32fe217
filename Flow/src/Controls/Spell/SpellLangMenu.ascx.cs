using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Flow.Common;
using Flow.FlowCode;

namespace Flow.Controls.Spell
{
    /// <summary>
    /// A menu of the spelling languages named in the LanguageSpell preference (comma separated);
    /// the one chosen becomes the dictionary of the spell checkers beside the menu.
    /// </summary>
    public class SpellLangMenu : UserControl
    {
        protected DropDownList listLanguage;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                listLanguage.DataSource = TalmeviaPreferencesStatic.PreferenceString("LanguageSpell").Split(',');
                listLanguage.DataBind();
            }
        }

        protected void listLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (Control c in NamingContainer.Controls)
            {
                RadSpell spell = c as RadSpell;
                if (spell != null)
                    spell.DictionaryLanguage = listLanguage.SelectedValue;
            }
        }
    }
}
