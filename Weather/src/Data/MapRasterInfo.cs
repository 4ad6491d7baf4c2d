/*
 * Holds the Mapbox raster frames of an animated map overlay and steps through them by changing
 * opacity. Each MapRasterInfo pairs a tile name with its raster source and layer. Every frame's
 * Layer must be assigned before SetLayerVisibile reaches it. Callers are expected to advance one
 * index at a time, because each call hides only the frame just before it.
 */
using System.Linq;
using System.Collections.Generic;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using Java.Lang;
using static Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory;

namespace Weather.Data
{
    class MapRasterInfoList : List<MapRasterInfo>
    {
        public void SetLayerVisibile(int index)
        {
            // An index past the end wraps to 0, so callers can simply increment. A negative index
            // does nothing. For example, with 5 frames, index 5 becomes 0, which shows frame 0 and
            // hides frame 4.
            if(index >= Count)
            {
                index = 0;
            }
            if(index >= 0)
            {
                // Shows this frame at 0.8 opacity, then hides the one before it. Frame 0 hides the
                // last frame, so the loop stays seamless; a single frame stays shown.
                this.ElementAt(index).Layer.SetProperties(RasterOpacity(Java.Lang.Float.ValueOf(0.8f)));
                int previndex = 0;
                if (index == 0)
                {
                    previndex = Count - 1;
                }
                else
                {
                    previndex = index - 1;
                }
                if (previndex != index)
                {
                    this.ElementAt(previndex).Layer.SetProperties(RasterOpacity(Java.Lang.Float.ValueOf(0.0f)));
                }
            }
        }
    }
    class MapRasterInfo
    {
        RasterSource theSource;
        RasterLayer theLayer;
        string tile;

        public MapRasterInfo(string intile)
        {
            tile = intile;
        }

        MapRasterInfo(RasterSource source, RasterLayer layer, string intile)
        {
            theSource = source;
            theLayer = layer;
            tile = intile;
        }

        public string TileName { get => tile; set => tile = value; }
        public RasterLayer Layer { get => theLayer; set => theLayer = value; }
        public RasterSource Source { get => theSource; set => theSource = value; }
    }
}
