using System.Windows.Forms;

namespace Library
{
    /// <summary>
    /// Provides a customized text edit control class.
    /// </summary>
    public class CtrlDateText : System.Windows.Forms.TextBox
    {
        /// <summary>
        /// Indicates that we want to process the key (as well)
        /// </summary>
        public bool KeepTab;
        /// <summary>
        /// KeepEnter and KeepEscape work like KeepTab for Enter and Escape; all three start false,
        /// leaving those keys to the form.
        /// </summary>
        public bool KeepEnter;
        public bool KeepEscape;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CtrlDateText()
            : base()
        {
            this.KeepTab = false;
            this.KeepEnter = false;
            this.KeepEscape = false;
        }

        /// <summary>
        /// If it's not a special key, treat it as input the control wants. Otherwise,
        /// let the parent decide what to do with it.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            bool input;

            // keyData includes modifiers, so only Tab, Shift+Tab, plain Enter and plain Escape are
            // matched; Ctrl+Enter, for example, falls to default.
            switch (keyData)
            {
                case Keys.Tab:
                case (Keys.Tab | Keys.Shift):
                    if (this.KeepTab)
                        input = true;
                    else
                        input = base.IsInputKey(keyData);
                    break;

                case Keys.Return:
                    if (this.KeepEnter)
                        input = true;
                    else
                        input = base.IsInputKey(keyData);
                    break;

                case Keys.Escape:
                    if (this.KeepEscape)
                        input = true;
                    else
                        input = base.IsInputKey(keyData);
                    break;

                default:
                    input = base.IsInputKey(keyData);
                    break;
            }

            return (input);
        }
    }
}
