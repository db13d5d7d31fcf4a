// Stand-in for the MaterialDesignThemes package, which no registry here serves: only the
// members that D0 Music Manager uses, written from its callers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows its content, and shows dialogs over the window that holds it.
    /// </summary>
    public class DialogHost : ContentControl
    {
        private static readonly List<DialogHost> loadedHosts = new List<DialogHost>();

        public DialogHost()
        {
            Loaded += (sender, e) => loadedHosts.Add(this);
            Unloaded += (sender, e) => loadedHosts.Remove(this);
        }

        public static Task<object> Show(object content)
        {
            if (loadedHosts.Count == 0)
                throw new InvalidOperationException("No loaded DialogHost to show the dialog in.");

            Window owner = Window.GetWindow(loadedHosts[loadedHosts.Count - 1]);
            var dialog = new Window()
            {
                Content = content,
                Owner = owner,
                Title = owner?.Title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };
            dialog.ShowDialog();
            return Task.FromResult<object>(null);
        }
    }

    /// <summary>
    /// Shows its content only while IsActive is true.
    /// </summary>
    public class Snackbar : ContentControl
    {
        public Snackbar()
        {
            IsActive = false;
        }

        public bool IsActive
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }

    public class SnackbarMessage : ContentControl
    {
    }
}
