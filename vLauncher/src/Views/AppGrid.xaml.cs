/*
 * Lays out app view models as tiles on a horizontally scrolling grid. Whenever ItemsSource is
 * replaced, RefreshItems removes all tiles, adds columns when there are too few, and places one
 * ContentPresenter per item using ItemTemplate. Tiles sit on an eight-column pitch, each spanning
 * seven columns and five rows, arranged according to the item count. The mouse wheel drives
 * horizontal scrolling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using vLauncher.ViewModels;

namespace vLauncher.Views;
/// <summary>
/// Interaktionslogik für AppGrid.xaml
/// </summary>
public partial class AppGrid : UserControl
{
    public static readonly DependencyProperty ItemTemplateProperty =
       DependencyProperty.Register(
           "ItemTemplate",
           typeof(DataTemplate),
           typeof(AppGrid),
           new PropertyMetadata(null)
       );
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(
            "ItemsSource",
            typeof(IEnumerable<AppViewModel2>),
            typeof(AppGrid),
            new PropertyMetadata(null,OnItemSourceChanged)
        );

    public DataTemplate ItemTemplate
    {
        get
        {
            return (DataTemplate)GetValue(ItemTemplateProperty);
        }
        set
        {
            SetValue(ItemTemplateProperty, value);
        }
    }
    public IEnumerable<AppViewModel2> ItemsSource
    {
        get
        {
            return (IEnumerable<AppViewModel2>)GetValue(ItemsSourceProperty);
        }
        set
        {
            SetValue(ItemsSourceProperty, value);
        }
    }

    /// <summary>
    /// Only assigning a new collection triggers a refresh; changes inside the same collection are
    /// not observed here.
    /// </summary>
    private static void OnItemSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is AppGrid appGrid)
           appGrid.RefreshItems();
    }

    public AppGrid()
    {
        InitializeComponent();
    }

    private void RefreshItems()
    {
        ApplicationGrid.Children.Clear();

        // A null source, such as a binding whose source is reset, leaves the grid empty.
        if (ItemsSource is null)
            return;

        // Each pair of items needs eight columns, less one trailing spacer: 14 items need
        // ceil(14/2)*8-1 = 55 columns.
        if (ApplicationGrid.ColumnDefinitions.Count < Math.Ceiling((double)ItemsSource.Count() / 2) * 8 - 1)
        {
            ExpandAppGrid(ItemsSource.Count());
        }

        for (int i = 0; i < ItemsSource.Count(); i++)
        {
            ContentPresenter contentPresenter = new ContentPresenter()
                {
                    Content = ItemsSource.ElementAt(i),
                    ContentTemplate = ItemTemplate
                };
            ApplicationGrid.Children.Add(contentPresenter);
            Grid.SetRowSpan(contentPresenter, 5);
            Grid.SetColumnSpan(contentPresenter, 7);
            int columnPos, rowPos;

            if (ItemsSource.Count() > 6 && ItemsSource.Count() <= 12)
            {
                // Seven to twelve items fill two rows of six from left to right; the seventh item
                // (i=6) goes to row 8, column 0.
                rowPos = 2 + i / 6 * 6;
                columnPos = (i * 8) % (48);
            }
            else if (ItemsSource.Count() > 12)
            {
                // More than twelve items alternate between two rows column by column: i=0 and i=1
                // share column 0, i=2 and i=3 share column 8, and so on.
                rowPos = 2 + (i % 2) * 6;
                columnPos = (i / 2) * 8;
            }
            else
            {
                rowPos = 4;
                // Up to six items form one centred row at row 4. Four items start at slot 1,
                // giving columns 8, 16, 24 and 32. Three items are shifted half a slot, giving
                // columns 12, 20 and 28.
                if (ItemsSource.Count() % 2 == 0)
                {
                    columnPos = ((6 - ItemsSource.Count()) / 2 + i) * 8;
                }
                else
                {
                    columnPos = ((5 - ItemsSource.Count()) / 2 + i) * 8 + 4;
                }
            }

            Grid.SetColumn(contentPresenter, columnPos);
            Grid.SetRow(contentPresenter, rowPos);



        }
    }

    private void ExpandAppGrid(int appCount)
    {
        // The slots already present number (columns+1)/8. With 47 columns and 14 items that is 6,
        // so one slot is missing and eight columns, four spacer and tile pairs, are added.
        int expansion = (int)Math.Ceiling((double)appCount / 2) - ((ApplicationGrid.ColumnDefinitions.Count + 1) / 8);
        
        for (int i = 0; i < expansion*4; i++)
        {
            ApplicationGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = this.RefSpacerWidth.Width });
            ApplicationGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = this.RefTileWidth.Width });
        }
    }

    private void UserControl_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        // A wheel notch usually reports a Delta of 120, which moves the offset by 96 units;
        // positive deltas scroll toward the right end.
        double Offset = LibraryScroller.HorizontalOffset;
        float Factor = 0.8f;
        LibraryScroller.ScrollToHorizontalOffset(Offset + (e.Delta * Factor));
    }
}
