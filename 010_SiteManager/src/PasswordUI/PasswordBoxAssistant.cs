using System.Windows;
using System.Windows.Controls;

namespace SiteManager.PasswordUI
{
    /// <summary>
    /// Attached properties that let a PasswordBox's Password, which is not a dependency property,
    /// be bound through BoundPassword. BindPassword must be set to true to enable it.
    /// </summary>
    public static class PasswordBoxAssistant
    {
        #region BoundPassword
        // BoundPassword
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        /// <summary>
        /// Callback Function - Set the password after BoundPassword was changed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            // and when the BindPassword attached property has been set to true
            if (d == null || !GetBindPassword(d))
            {
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            box.PasswordChanged -= HandlePasswordChanged;

            string newPassword = (string)e.NewValue;

            if (!GetUpdatingPassword(box))
            {
                // Skipped while HandlePasswordChanged is pushing the box's own value, so the box
                // is not written back with the value it just raised.
                box.Password = newPassword;
            }

            // update the handler to handle future changes to the password
            box.PasswordChanged += HandlePasswordChanged;
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }
        #endregion BoundPassword
        #region BindPassword
        // BindPassword
        public static readonly DependencyProperty BindPassword =
            DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// Set Bind Password
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="value"></param>
        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }
        /// <summary>
        /// Get Binding Password
        /// </summary>
        /// <param name="dp"></param>
        /// <returns></returns>
        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }
        #endregion BindPassword
        #region UpdatingPassword
        /// <summary>
        /// Hook the correct event handlers
        /// </summary>
        #region UpdatingPassword
        // UpdatingPassword
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false));

        /// <summary>
        /// Called when establish if a password is bound to
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="e"></param>
        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = dp as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            if (box == null)
            {
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            bool wasBound = (bool)(e.OldValue);
            bool needToBind = (bool)(e.NewValue);

            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }
        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
        #endregion UpdatingPassword

        /// <summary>
        /// Updates the 'BoundPassword' property when the password property changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            // The UpdatingPassword flag is set around the write so OnBoundPasswordChanged knows
            // the change came from the box itself.
            var box = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);
            // push the new password into the BoundPassword property
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }
        #endregion
    }
}
