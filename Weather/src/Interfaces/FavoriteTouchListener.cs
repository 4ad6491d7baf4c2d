/*
 * Declares a callback carrying the FavoriteInfo of a touched favorite.
 */
using WeatherPortableLibrary.Data;

namespace Weather.Interfaces
{
    interface FavoriteTouchListener
    {
        void OnFavoriteTouched(FavoriteInfo info);
    }
}
