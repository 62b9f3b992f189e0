/*
 * Shows a date picker over a parent form and returns how it was closed. A shadow form is started
 * first, then a calendar form gets its format, range and starting value, is placed at the given
 * position, and slides in with the shadow. The call waits for the calendar's result. Both forms
 * are stopped, disposed and cleared before returning, so the fields only hold them during User.
 */
using System;
using System.Windows.Forms;

namespace Library
{
    // Маленькие календарики

    public class PopupCalendar
    {
        private Form ParentForm;
        private float FontPoint;
        private FormShadow TheShadow;
        private FormCalendar TheCalendar;

        public PopupCalendar(Form parent_form)
        {
            ParentForm = parent_form;
            // 8.25 points is used when no font size is passed in.
            FontPoint = 8.25f;
            TheShadow = null;
            TheCalendar = null;
        }

        public PopupCalendar(Form parent_form, float font_point)
        {
            ParentForm = parent_form;
            FontPoint = font_point;
            TheShadow = null;
            TheCalendar = null;
        }

        public DialogResult User(int x_pos, int y_pos, string d_format, DateTime d_min, DateTime d_max, ref DateTime d_value)
        {
            TheShadow = new FormShadow();
            TheShadow.Start(ParentForm);
            TheCalendar = new FormCalendar(FontPoint);
            TheCalendar.CustomFormat = d_format;
            TheCalendar.MinDate = d_min;
            TheCalendar.MaxDate = d_max;
            TheCalendar.Value = d_value;
            TheCalendar.Start(ParentForm, x_pos, y_pos);
            TheShadow.ShadowTo(TheCalendar);
            TheShadow.SlideIn(TheCalendar, PopupSlide.BottomToTop);
            DialogResult e = TheCalendar.Wait();
            if (e == DialogResult.OK)
            {
                // The ref value changes only on OK; any other result leaves the caller's date as
                // it was.
                d_value = TheCalendar.Value;
                TheShadow.SlideOut(TheCalendar, PopupSlide.TopToBottom);
            }
            else
            {
                // Any result other than OK hides both forms at once instead of sliding them out.
                // DoEvents lets the zero opacity show before they are stopped.
                TheShadow.Opacity = 0;
                TheCalendar.Opacity = 0;
                Application.DoEvents();
            }
            TheShadow.Stop();
            TheCalendar.Stop();
            TheShadow.Dispose();
            TheCalendar.Dispose();
            TheShadow = null;
            TheCalendar = null;
            return e;
        }
    }
}
