using System;
using System.Windows;

namespace Ixsavik.Shared
{
    public partial class AboutWindow : Window
    {
        public AboutWindow(string productName, string version, int firstYear, string extraText)
        {
            InitializeComponent();
            Title = "About " + productName;
            ProductText.Text = productName;
            VersionText.Text = "Version " + version;
            CopyrightText.Text = $"Copyright © {firstYear}–{DateTime.Now.Year} Ixsavik";
            if (extraText == null) return;
            ExtraText.Text = extraText;
            ExtraText.Visibility = Visibility.Visible;
        }
    }
}
