/*
 * Popup page built from compiled XAML that keeps the task ids passed in by whoever opens it.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private List<long> _taskIds;

        public LoadingPage(List<long> taskIds)
        {
            InitializeComponent();
            // Stores the caller's list reference rather than a copy, so later changes to that list
            // show here.
            _taskIds = taskIds;
        }
    }
}
