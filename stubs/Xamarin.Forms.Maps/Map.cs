// Stand-in for Xamarin.Forms.Maps' Map (not served here): a plain view that holds its pins, its map
// elements and the region it shows. Headless no map is drawn, so MoveToRegion shows the region at
// once (on a phone the renderer moves there and reports it back as VisibleRegion).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty MoveToLastRegionOnLayoutChangeProperty =
            BindableProperty.Create(nameof(MoveToLastRegionOnLayoutChange), typeof(bool), typeof(Map), true);

        readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();
        readonly ObservableCollection<MapElement> _mapElements = new ObservableCollection<MapElement>();

        public Map()
        {
        }

        public Map(MapSpan region)
        {
            VisibleRegion = region;
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool MoveToLastRegionOnLayoutChange
        {
            get => (bool)GetValue(MoveToLastRegionOnLayoutChangeProperty);
            set => SetValue(MoveToLastRegionOnLayoutChangeProperty, value);
        }

        public IList<Pin> Pins => _pins;

        public IList<MapElement> MapElements => _mapElements;

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}
