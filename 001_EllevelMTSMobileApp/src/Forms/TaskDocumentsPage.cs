/*
 * Lists tasks for a fixed set of task ids, each with its document count, and opens a task's
 * document installation page when it is selected. The tasks service reloads the list each time the
 * page appears, on pull-to-refresh and from a toolbar item. Each load sets Document_Count from the
 * task's Documents list before binding it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ellevel.MTS.MobileApp.Codes.Models;
using Ellevel.MTS.MobileApp.Codes.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskDocumentsPage : ContentPage
    {
        TasksService _service = new TasksService();
        /// <summary>
        /// Every load queries these same ids, kept from the constructor.
        /// </summary>
        List<long> _taskIds;
        public TaskDocumentsPage(List<long> taskIds)
        {
            InitializeComponent();
            _taskIds = taskIds;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            LoadPage(_taskIds);
        }
        async void LoadPage(List<long> taskIds)
        {
            var tasks = await _service.GetTasks(taskIds);
            foreach (var task in tasks)
            {
                task.Document_Count = task.Documents.Count;
            }
            ListViewTaskDocuments.ItemsSource = tasks;

            // After the first bind, the list reloads two seconds later through the refresh
            // handler, so each appearance fetches twice.
            await Task.Delay(2000);
            ListViewTaskDocuments_Refreshing(new object(), new EventArgs());
        }
        async void ListViewTaskDocuments_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as TaskModel;
            if (item != null)
            {
                // After the push is awaited, the selection is cleared so the same task can be
                // tapped again.
                await Navigation.PushAsync(new TaskDocumentInstallationPage(item.WorkOrder_Id, item.Id));
                ((ListView)sender).SelectedItem = null;
            }
        }

        async void ListViewTaskDocuments_Refreshing(object sender, EventArgs e)
        {
            var tasks = await _service.GetTasks(_taskIds);
            foreach (var task in tasks)
            {
                task.Document_Count = task.Documents.Count;
            }
            ListViewTaskDocuments.ItemsSource = tasks;
            // This stops the pull-to-refresh spinner; the toolbar reload skips it.
            ListViewTaskDocuments.EndRefresh();
        }

        async void ToolbarItem_Activated(object sender, EventArgs e)
        {
            var tasks = await _service.GetTasks(_taskIds);
            foreach (var task in tasks)
            {
                task.Document_Count = task.Documents.Count;
            }
            ListViewTaskDocuments.ItemsSource = tasks;
        }
    }
}
