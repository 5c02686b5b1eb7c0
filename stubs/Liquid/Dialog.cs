// Small working replacement of the Liquid control library's Dialog: a modal dialog whose content
// comes from XAML, with buttons that close it and say which one did.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Liquid
{
    public enum DialogButtons
    {
        Custom
    }

    public class DialogEventArgs : EventArgs
    {
        public DialogEventArgs(object tag)
        {
            Tag = tag;
        }

        /// <summary>
        /// The tag of the button that closed the dialog.
        /// </summary>
        public object Tag { get; private set; }
    }

    public delegate void DialogEventHandler(object sender, DialogEventArgs e);

    /// <summary>
    /// Hidden until ShowAsModal; a click on one of its buttons closes it and raises Closed.
    /// </summary>
    [ContentProperty("Content")]
    public class Dialog : ContentControl
    {
        #region Fields

        private readonly StackPanel _buttons;

        #endregion

        #region Constructor

        public Dialog()
        {
            Visibility = Visibility.Collapsed;
            _buttons = new StackPanel() { Orientation = Orientation.Horizontal };
            Border.Adopt(this, null, _buttons);
        }

        #endregion

        #region Properties

        public string Title { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                foreach (UIElement child in base.VisualChildren)
                {
                    yield return child;
                }
                yield return _buttons;
            }
        }

        #endregion

        #region Events

        public event DialogEventHandler Closed;

        #endregion

        #region Methods

        /// <summary>
        /// Adds a button showing content; its click closes the dialog with tag.
        /// </summary>
        public Button CreateButton(DialogButtons buttons, object content, object tag)
        {
            Button button = new Button()
            {
                Content = content,
                Tag = tag
            };
            button.Click += new RoutedEventHandler(Button_Click);
            _buttons.Children.Add(button);
            return button;
        }

        public void ShowAsModal()
        {
            Visibility = Visibility.Visible;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            if (Closed != null)
            {
                Closed(this, new DialogEventArgs(((Button)sender).Tag));
            }
        }

        #endregion
    }
}
