/*
 * Declares callbacks a city search view raises: a map location, a city id, a GPS search request or
 * a touched City.
 */
using Com.Mapbox.Mapboxsdk.Geometry;
using System;
using WeatherPortableLibrary.Data;

namespace Weather.Interfaces
{
    interface CitySearchListener
    {
        void OnMapSearch(LatLng latlng);
        void OnSelectCity(String Id);
        void OnSearchByGPS();
        void OnCityTouched(City info);

    }
}
