/*
 * Defines an exception carrying a message, the control it concerns, and that control's nearest
 * enclosing TabPage.
 */
using System;
using System.Windows.Forms;

namespace Library
{
    public class Validation : Exception
    {
        public Control      TheControl;
        public TabPage      TheTab;

        public Validation(string the_text, Control the_control) : base(the_text)
        {
            TheControl      = the_control;
            TheTab          = null;

            // Walks up the parent chain and keeps the first TabPage it finds. TheTab stays null if
            // there is none.
            for (Control i = the_control.Parent; i != null; i = i.Parent)
            {
                if (i is TabPage)
                {
                    TheTab = (TabPage) i;
                    return;
                }
            }
        }
    }
}
