using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace MutantRegistry
{
    /// <summary>
    /// Holds the user interface language. Infect gives a menu item the choice of language;
    /// choosing one switches the language and raises Mutating, so the owner refreshes its texts.
    /// </summary>
    public class SingletonMutantRegistry
    {
        private static readonly SingletonMutantRegistry s_instance = new SingletonMutantRegistry();

        /// <summary>
        /// The languages the user interface has texts for.
        /// </summary>
        private static readonly CultureInfo[] s_languages = { new CultureInfo("en") };

        private SingletonMutantRegistry() { }

        public static SingletonMutantRegistry Instance { get { return s_instance; } }

        public event EventHandler Mutating;

        public void Infect(object target)
        {
            ToolStripDropDownItem item = target as ToolStripDropDownItem;
            if (item == null) return;
            ToolStripMenuItem languages = new ToolStripMenuItem("Language");
            foreach (CultureInfo language in s_languages)
            {
                ToolStripMenuItem choice = new ToolStripMenuItem(language.NativeName);
                choice.Tag = language;
                choice.Checked = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == language.TwoLetterISOLanguageName;
                choice.Click += new EventHandler(OnLanguageClick);
                languages.DropDownItems.Add(choice);
            }
            item.DropDownItems.Add(languages);
        }

        private void OnLanguageClick(object sender, EventArgs e)
        {
            ToolStripMenuItem choice = (ToolStripMenuItem)sender;
            Thread.CurrentThread.CurrentUICulture = (CultureInfo)choice.Tag;
            foreach (ToolStripMenuItem other in choice.Owner.Items)
            {
                other.Checked = other == choice;
            }
            if (Mutating != null)
            {
                Mutating(this, EventArgs.Empty);
            }
        }
    }
}
