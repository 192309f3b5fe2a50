/*
 * Builds the row layout that a work-order list uses for each item, entirely in code instead of
 * XAML. A shared DataTemplate calls CreateWorkOrderCell once per cell it needs, and every label in
 * the row binds by property name to the item set as the cell's BindingContext. The icon labels
 * take their font family from IconFontFamily, which picks a value by runtime platform. The 4x4
 * grid puts a colour bar and icon on the left, text lines in the middle and a package count and
 * arrow on the right.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellevel.MTS.MobileApp.Forms
{
    public partial class WorkOrderDetailSecondPage : ContentPage
    {
        /// <summary>
        /// Static, so every page instance shares one template; it holds only the factory delegate,
        /// and each realised cell still gets its own new controls from CreateWorkOrderCell.
        /// </summary>
        private static readonly DataTemplate WorkOrderItemTemplate = new DataTemplate(CreateWorkOrderCell);

        /// <summary>
        /// Android and iOS name embedded fonts differently, so the family string is chosen per
        /// platform: Android gets a file-plus-family form and iOS the bare family name.
        /// </summary>
        private static string IconFontFamily()
        {
            if (Device.RuntimePlatform == Device.Android)
                return "fa-solid-900.ttf#Font Awesome 5 Free Regular";
            if (Device.RuntimePlatform == Device.iOS)
                return "Font Awesome 5 Free";
            // Any other platform gets null, so no icon font is set there.
            return null;
        }

        /// <summary>
        /// Returns object because DataTemplate's factory delegate is typed that way; the value is
        /// always a ViewCell wrapping the grid.
        /// </summary>
        private static object CreateWorkOrderCell()
        {
            var grid = new Grid();
            // The whole row's background follows the item's BackColor, while the left strip
            // follows CarColor separately.
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BackColor");
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The first three rows size to their text, and the fourth takes whatever height is
            // left.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The outer columns are fixed at 27 and 25 units, and the two middle columns split the
            // rest 70:30; a 352-unit-wide row leaves 300, giving 210 and 90.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(27) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });

            var colorBar = new BoxView();
            Grid.SetRow(colorBar, 0);
            Grid.SetColumn(colorBar, 0);
            // Spans all four rows so the colour bar runs the full height of the cell.
            Grid.SetRowSpan(colorBar, 4);
            colorBar.SetBinding(VisualElement.BackgroundColorProperty, "CarColor");
            grid.Children.Add(colorBar);

            var iconLayout = new StackLayout
            {
                Padding = new Thickness(5, 0, 0, 0),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };
            // Shares column 0 and all four rows with the colour bar; it is added later, so the
            // icon draws on top of the bar.
            Grid.SetRow(iconLayout, 0);
            Grid.SetColumn(iconLayout, 0);
            Grid.SetRowSpan(iconLayout, 4);
            var truckIcon = new Label
            {
                Text = "\uF0D1",
                TextColor = Color.WhiteSmoke,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = IconFontFamily()
            };
            iconLayout.Children.Add(truckIcon);
            grid.Children.Add(iconLayout);

            // Row 0 of the middle column holds the bold number line, and the outer and inner
            // layouts both fill horizontally.
            var numberLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(numberLayout, 0);
            Grid.SetColumn(numberLayout, 1);
            var numberInnerLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            var numberLabel = new Label
            {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The string format prefixes the bound value, so an item whose No is 1042 shows
            // "Sip.No: 1042".
            numberLabel.SetBinding(Label.TextProperty, "No", stringFormat: "Sip.No: {0}");
            numberInnerLayout.Children.Add(numberLabel);
            numberLayout.Children.Add(numberInnerLayout);
            grid.Children.Add(numberLayout);

            var refLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(refLayout, 1);
            Grid.SetColumn(refLayout, 1);
            // Spans columns 1 and 2, leaving column 3 free for the arrow in rows 1 and 2.
            Grid.SetColumnSpan(refLayout, 2);
            var refInnerLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            var refLabel = new Label { TextColor = Color.Black };
            refLabel.SetBinding(Label.TextProperty, "RefNo", stringFormat: "Ref.No: {0}");
            refInnerLayout.Children.Add(refLabel);
            refLayout.Children.Add(refInnerLayout);
            grid.Children.Add(refLayout);

            var deliveryDateLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(deliveryDateLayout, 2);
            Grid.SetColumn(deliveryDateLayout, 1);
            Grid.SetColumnSpan(deliveryDateLayout, 2);
            var deliveryDateInnerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var deliveryDateLabel = new Label
            {
                TextColor = Color.DimGray,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            };
            // In this custom format the slashes are replaced by the current culture's date
            // separator, and HH gives a 24-hour clock.
            deliveryDateLabel.SetBinding(Label.TextProperty, "ExpectedDeliveryDate", stringFormat: "Teslim Zamanı: {0:dd/MM/yyyy HH:mm}");
            deliveryDateInnerLayout.Children.Add(deliveryDateLabel);
            deliveryDateLayout.Children.Add(deliveryDateInnerLayout);
            grid.Children.Add(deliveryDateLayout);

            var targetFirmLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(targetFirmLayout, 3);
            Grid.SetColumn(targetFirmLayout, 1);
            // The last row spans columns 1 to 3, because the arrow only covers rows 1 and 2 and
            // the right side is free here.
            Grid.SetColumnSpan(targetFirmLayout, 3);
            var targetFirmInnerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var targetFirmLabel = new Label
            {
                TextColor = Color.DimGray,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            };
            targetFirmLabel.SetBinding(Label.TextProperty, "TargetFirm", stringFormat: "Teslim Firma: {0}");
            targetFirmInnerLayout.Children.Add(targetFirmLabel);
            targetFirmLayout.Children.Add(targetFirmInnerLayout);
            grid.Children.Add(targetFirmLayout);

            var packagesLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 10, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(packagesLayout, 0);
            Grid.SetColumn(packagesLayout, 2);
            // Spans the 30-star and 25-unit columns in row 0 and is end-aligned with right
            // padding.
            Grid.SetColumnSpan(packagesLayout, 2);
            var packagesLabel = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // NoWrap keeps the count on one line; a NumberOfPackages of 3 shows "3 paket".
            packagesLabel.SetBinding(Label.TextProperty, "NumberOfPackages", stringFormat: "{0} paket");
            packagesLayout.Children.Add(packagesLabel);
            grid.Children.Add(packagesLayout);

            var arrowLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 10, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Spans rows 1 and 2 in the last fixed-width column and is centred vertically across
            // them.
            Grid.SetRow(arrowLayout, 1);
            Grid.SetRowSpan(arrowLayout, 2);
            Grid.SetColumn(arrowLayout, 3);
            var arrowIcon = new Label
            {
                Text = "\uF054",
                TextColor = Color.Black,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = IconFontFamily()
            };
            arrowLayout.Children.Add(arrowIcon);
            grid.Children.Add(arrowLayout);

            // The grid is wrapped in a ViewCell because list templates expect cells, not bare
            // views.
            return new ViewCell { View = grid };
        }
    }
}
