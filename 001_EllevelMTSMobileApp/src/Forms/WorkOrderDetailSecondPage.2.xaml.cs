/*
 * Builds the work order detail page in code: a hidden waiting overlay sits above header and detail
 * grids whose labels bind to the binding context, and every action button starts hidden.
 */
using System;
using Xamarin.Forms;

namespace Ellevel.MTS.MobileApp.Forms
{
    public partial class WorkOrderDetailSecondPage : ContentPage
    {
        ActivityIndicator ActivityIndicatorBeginWorkOrder;
        AbsoluteLayout AbsoluteLayoutActivityIndicatorr;
        Grid WorkOrderHeaderGrid;
        Button ButtonTimeOut;
        Button ButtonCloseTimeOut;
        Button ButtonCancelWorkOrder;
        Label LabelWorkOrderStatus;
        Button ButtonCompleteWorkOrder;
        Button ButtonBeginWorkOrder;
        Label LabelWorkOrderTasks;
        /// <summary>
        /// Cells are recycled and rows may differ in height.
        /// </summary>
        ListView ListViewTasks;
        StackLayout StackLayoutWorkOrderDetail;

        private void InitializeComponent()
        {
            Title = "İş Emri Detayları";
            NavigationPage.SetHasBackButton(this, false);

            // Bekleme göstergesi
            ActivityIndicatorBeginWorkOrder = new ActivityIndicator
            {
                IsVisible = false,
                Color = Color.White,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30
            };
            var waitLabel = new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = "Lütfen bekleyin...",
                VerticalOptions = LayoutOptions.Center
            };
            var waitPanel = new StackLayout
            {
                Padding = new Thickness(6),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Opacity = 0.9,
                Children = { ActivityIndicatorBeginWorkOrder, waitLabel }
            };
            AbsoluteLayout.SetLayoutBounds(waitPanel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(waitPanel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayoutActivityIndicatorr = new AbsoluteLayout
            {
                BackgroundColor = Color.Gray,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { waitPanel }
            };

            // Başlık alanı
            WorkOrderHeaderGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            WorkOrderHeaderGrid.SetBinding(VisualElement.BackgroundColorProperty, "LabelColor");

            var workOrderNoTitlePanel = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = "İş emri No",
                        TextColor = Color.White,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start
                    }
                }
            };
            Grid.SetRow(workOrderNoTitlePanel, 0);
            WorkOrderHeaderGrid.Children.Add(workOrderNoTitlePanel);

            var workOrderNoLabel = new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            workOrderNoLabel.SetBinding(Label.TextProperty, "Id");
            var workOrderNoPanel = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                Children = { workOrderNoLabel }
            };
            Grid.SetRow(workOrderNoPanel, 1);
            WorkOrderHeaderGrid.Children.Add(workOrderNoPanel);

            var routeButton = new Button
            {
                Text = "Rota",
                TextColor = Color.White,
                CornerRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = Color.DodgerBlue,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            routeButton.Clicked += ButtonRoute_Clicked;
            var routePanel = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                Children = { routeButton }
            };
            Grid.SetColumn(routePanel, 1);
            Grid.SetRowSpan(routePanel, 2);
            WorkOrderHeaderGrid.Children.Add(routePanel);

            ButtonTimeOut = new Button
            {
                Text = "Ara Ver",
                TextColor = Color.White,
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                CornerRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = Color.Gray,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ButtonTimeOut.Clicked += ButtonTimeOut_Clicked;
            ButtonCloseTimeOut = new Button
            {
                Text = "Ara Bitir",
                TextColor = Color.White,
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                CornerRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = Color.Green,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ButtonCloseTimeOut.Clicked += ButtonCloseTimeOut_Clicked;
            ButtonCancelWorkOrder = new Button
            {
                Text = "İptal",
                Padding = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                TextColor = Color.White,
                CornerRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ButtonCancelWorkOrder.SetBinding(Button.CommandParameterProperty, "Id");
            ButtonCancelWorkOrder.Clicked += ButtonWorkOrderCancel_Clicked;
            var actionPanel = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Horizontal,
                Children = { ButtonTimeOut, ButtonCloseTimeOut, ButtonCancelWorkOrder }
            };
            Grid.SetColumn(actionPanel, 2);
            Grid.SetRowSpan(actionPanel, 2);
            WorkOrderHeaderGrid.Children.Add(actionPanel);

            // Detay alanı
            var detailGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            LabelWorkOrderStatus = new Label
            {
                TextColor = Color.FromHex("#B71C1C"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            LabelWorkOrderStatus.SetBinding(Label.TextProperty, "WorkOrderStatus");
            var statusPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = "Durum",
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    LabelWorkOrderStatus
                }
            };

            var operationTypeLabel = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            operationTypeLabel.SetBinding(Label.TextProperty, "Label_OperationType");
            var operationTypePanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { operationTypeLabel }
            };

            var noteLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            noteLabel.SetBinding(Label.TextProperty, "Note");
            var notePanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = "Not",
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    noteLabel
                }
            };

            var statusRow = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = { statusPanel, operationTypePanel, notePanel }
            };
            Grid.SetRow(statusRow, 0);
            Grid.SetColumnSpan(statusRow, 3);
            detailGrid.Children.Add(statusRow);

            var totalWeightLabel = new Label
            {
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            totalWeightLabel.SetBinding(Label.TextProperty, "TotalWeight");
            var totalWeightPanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = "T. Ağırlık",
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    totalWeightLabel
                }
            };

            var totalVolumetricWeightLabel = new Label
            {
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            totalVolumetricWeightLabel.SetBinding(Label.TextProperty, "TotalVolumetricWeight");
            var totalVolumetricWeightPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = "T. Desi",
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    },
                    totalVolumetricWeightLabel
                }
            };

            var totalPackagesLabel = new Label
            {
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            totalPackagesLabel.SetBinding(Label.TextProperty, "TotalNumberOfPackages");
            var totalPackagesPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = "T. Paket",
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    totalPackagesLabel
                }
            };

            var totalsRow = new StackLayout
            {
                Padding = new Thickness(10, 20, 10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children = { totalWeightPanel, totalVolumetricWeightPanel, totalPackagesPanel }
            };
            Grid.SetRow(totalsRow, 1);
            Grid.SetColumn(totalsRow, 0);
            Grid.SetColumnSpan(totalsRow, 3);
            detailGrid.Children.Add(totalsRow);

            ButtonCompleteWorkOrder = new Button
            {
                Text = "İş Emrini Tamamla",
                Padding = new Thickness(5, 1, 5, 1),
                IsVisible = false,
                TextColor = Color.White,
                BorderRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                BackgroundColor = Color.Green,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ButtonCompleteWorkOrder.Clicked += ButtonWorkOrderComplete_Clicked;
            ButtonBeginWorkOrder = new Button
            {
                Text = "iş Emrine Başla",
                Padding = new Thickness(5, 1, 5, 1),
                IsVisible = false,
                TextColor = Color.White,
                BorderRadius = 25,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                BackgroundColor = Color.Green,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ButtonBeginWorkOrder.Clicked += ButtonWorkOrderBegin_Clicked;
            LabelWorkOrderTasks = new Label
            {
                Text = "İş Emri Görevleri",
                IsVisible = false,
                BackgroundColor = Color.Gray,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            var workOrderButtonsRow = new StackLayout
            {
                BackgroundColor = Color.Gray,
                Orientation = StackOrientation.Horizontal,
                Children = { ButtonCompleteWorkOrder, ButtonBeginWorkOrder, LabelWorkOrderTasks }
            };
            Grid.SetRow(workOrderButtonsRow, 2);
            Grid.SetColumn(workOrderButtonsRow, 0);
            Grid.SetColumnSpan(workOrderButtonsRow, 3);
            detailGrid.Children.Add(workOrderButtonsRow);

            ListViewTasks = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorColor = Color.Black,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = WorkOrderItemTemplate
            };
            ListViewTasks.ItemSelected += ListViewTasks_ItemSelected;
            var tasksRow = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { ListViewTasks }
            };
            Grid.SetRow(tasksRow, 3);
            Grid.SetColumn(tasksRow, 0);
            Grid.SetColumnSpan(tasksRow, 3);
            detailGrid.Children.Add(tasksRow);

            StackLayoutWorkOrderDetail = new StackLayout
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { WorkOrderHeaderGrid, detailGrid }
            };

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { AbsoluteLayoutActivityIndicatorr, StackLayoutWorkOrderDetail }
            };
        }
    }
}
