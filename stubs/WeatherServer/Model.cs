// Stand-in of the weather service: its data folder and the weather computed from it (interpolation, sun, aggregates).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace WeatherServer
{
    sealed class CityData
    {
        public string id, name, countryCode, countryName, department, municipal, zone;
        public Dictionary<string, string> names = new Dictionary<string, string>();
        public double lat, lon, dt;
        [JsonIgnore] public TimeZoneInfo Zone;

        public IEnumerable<string> AllNames() => names.Values.Prepend(name);
        public string NameFor(string lang) => lang != null && names.TryGetValue(lang.ToLowerInvariant(), out string n) ? n : name;
    }

    sealed class SeriesData
    {
        public double swing;
        public double[][] points;
    }

    sealed class WeatherFile
    {
        public Dictionary<string, string> codes;
        public Dictionary<string, SeriesData> series;
    }

    sealed class WebcamData
    {
        public string id, title, city, status;
        public double lat, lon, ageHours;
    }

    sealed class AlertData
    {
        public string id, severity, title, description;
        public int alarmcode;
        public double fromHours, untilHours, lat, lon, radiusKm;
        public double[][] polygon;

        public bool Covers(double la, double lo)
        {
            if (polygon == null)
            {
                return Data.Km(la, lo, lat, lon) <= radiusKm;
            }
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                double[] a = polygon[i], b = polygon[j];
                if ((a[0] > la) != (b[0] > la) && lo < (b[1] - a[1]) * (la - a[0]) / (b[0] - a[0]) + a[1])
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }

    /// <summary>The data folder: cities.json, weather.json, webcams.json, alerts.json.</summary>
    sealed class Data
    {
        public readonly List<CityData> Cities;
        public readonly WeatherFile Weather;
        public readonly List<WebcamData> Webcams;
        public readonly List<AlertData> Alerts;

        public Data(string dir)
        {
            var json = JsonSerializer.Create();
            T Read<T>(string name)
            {
                using (var reader = new JsonTextReader(File.OpenText(Path.Combine(dir, name))))
                {
                    return json.Deserialize<T>(reader);
                }
            }
            Cities = Read<List<CityData>>("cities.json");
            Weather = Read<WeatherFile>("weather.json");
            Webcams = Read<List<WebcamData>>("webcams.json");
            Alerts = Read<List<AlertData>>("alerts.json");
            foreach (var c in Cities)
            {
                c.Zone = TimeZoneInfo.FindSystemTimeZoneById(c.zone);
            }
        }

        public static double Km(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        public CityData ById(string id) => Cities.FirstOrDefault(c => c.id == id);

        public CityData Nearest(double lat, double lon) => Cities.OrderBy(c => Km(lat, lon, c.lat, c.lon)).First();

        public string Describe(int code) => Weather.codes.TryGetValue(code.ToString(), out string d) ? d : "";

        /// <summary>The weather place of a city seen from a position: its own series or the nearest one.</summary>
        public Place PlaceOf(CityData c, double lat, double lon)
        {
            var own = Weather.series.ContainsKey(c.id) ? c : Cities.Where(x => Weather.series.ContainsKey(x.id)).OrderBy(x => Km(x.lat, x.lon, c.lat, c.lon)).First();
            return new Place { City = c, Series = Weather.series[own.id], Lat = lat, Lon = lon };
        }
    }

    sealed class Place
    {
        public CityData City;
        public SeriesData Series;
        public double Lat, Lon;
    }

    sealed class Sample
    {
        public double T, Feels, Hum, Pres, Wind, Dir, Gust, Clouds, Rain, Snow, Pop, Elev;
        public int Uv, Code;
    }

    static class Sun
    {
        const double Rad = Math.PI / 180;

        static void Params(DateTime utc, out double eq, out double decl)
        {
            double g = 2 * Math.PI / 365 * (utc.DayOfYear - 1 + (utc.TimeOfDay.TotalHours - 12) / 24);
            eq = 229.18 * (0.000075 + 0.001868 * Math.Cos(g) - 0.032077 * Math.Sin(g) - 0.014615 * Math.Cos(2 * g) - 0.040849 * Math.Sin(2 * g));
            decl = 0.006918 - 0.399912 * Math.Cos(g) + 0.070257 * Math.Sin(g) - 0.006758 * Math.Cos(2 * g) + 0.000907 * Math.Sin(2 * g)
                - 0.002697 * Math.Cos(3 * g) + 0.00148 * Math.Sin(3 * g);
        }

        /// <summary>Elevation of the sun in degrees (NOAA solar position).</summary>
        public static double Elevation(double lat, double lon, DateTime utc)
        {
            Params(utc, out double eq, out double decl);
            double ha = ((utc.TimeOfDay.TotalMinutes + eq + 4 * lon) / 4 - 180) * Rad;
            double cz = Math.Sin(lat * Rad) * Math.Sin(decl) + Math.Cos(lat * Rad) * Math.Cos(decl) * Math.Cos(ha);
            return 90 - Math.Acos(Math.Clamp(cz, -1, 1)) / Rad;
        }

        /// <summary>Sunrise and sunset (UTC) of a local calendar date; polar day/night give noon ± 12 h / noon.</summary>
        public static void Times(double lat, double lon, DateTime localDate, out DateTime rise, out DateTime set)
        {
            var day = DateTime.SpecifyKind(localDate.Date, DateTimeKind.Utc);
            Params(day.AddHours(12 - lon / 15), out double eq, out double decl);
            double c = Math.Cos(90.833 * Rad) / (Math.Cos(lat * Rad) * Math.Cos(decl)) - Math.Tan(lat * Rad) * Math.Tan(decl);
            double ha = Math.Acos(Math.Clamp(c, -1, 1)) / Rad;
            rise = day.AddMinutes(720 - 4 * (lon + ha) - eq);
            set = day.AddMinutes(720 - 4 * (lon - ha) - eq);
        }
    }

    /// <summary>The weather of the data at one moment: every answer of one request uses the same now.</summary>
    sealed class Model
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] Points = { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW" };
        readonly Data data;
        public readonly DateTime Now, Anchor;

        public Model(Data data, DateTime utcNow)
        {
            this.data = data;
            Now = utcNow;
            Anchor = Floor(utcNow, 10);
        }

        public static DateTime Floor(DateTime t, int minutes) => new DateTime(t.Ticks - t.Ticks % TimeSpan.FromMinutes(minutes).Ticks, DateTimeKind.Utc);
        public static long Unix(DateTime utc) => (long)(utc - DateTime.UnixEpoch).TotalSeconds;
        public static string Utc(DateTime utc) => utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", Inv);
        public static string Local(DateTime local) => local.ToString("yyyy-MM-dd'T'HH:mm:ss", Inv);
        public static string F0(double v) => (Math.Round(v) + 0.0).ToString("F0", Inv);
        public static string F1(double v) => (Math.Round(v, 1) + 0.0).ToString("F1", Inv);
        static string Compass(double deg) => Points[(int)Math.Round(((deg % 360) + 360) % 360 / 22.5) % 16];
        static int CloudCode(double cl) => cl < 11 ? 800 : cl < 25 ? 801 : cl < 50 ? 802 : cl < 85 ? 803 : 804;
        static int Rank(int c) => c / 100 == 2 ? 5 : c / 100 == 6 ? 4 : c / 100 == 5 || c / 100 == 3 ? 3 : c / 100 == 7 ? 2 : 1;

        public DateTime ToLocal(Place p, DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(utc, p.City.Zone);

        public DateTime ToUtc(Place p, DateTime local)
        {
            local = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
            while (p.City.Zone.IsInvalidTime(local))
            {
                local = local.AddMinutes(30);
            }
            return TimeZoneInfo.ConvertTimeToUtc(local, p.City.Zone);
        }

        /// <summary>Interpolates the place's series at a moment, adds the day-night swing and derives the rest.</summary>
        public Sample At(Place p, DateTime utc)
        {
            var rows = p.Series.points;
            double h = (utc - Anchor).TotalHours;
            int i = 0;
            while (i < rows.Length - 2 && rows[i + 1][0] <= h)
            {
                i++;
            }
            double[] r0 = rows[i], r1 = rows[Math.Min(i + 1, rows.Length - 1)];
            double f = r1[0] > r0[0] ? Math.Clamp((h - r0[0]) / (r1[0] - r0[0]), 0, 1) : 0;
            double V(int k) => r0[k] + (r1[k] - r0[k]) * f;
            var near = f < 0.5 ? r0 : r1;
            var s = new Sample { Hum = V(2), Pres = V(3), Wind = V(4), Dir = near[5], Gust = V(6), Clouds = V(7), Rain = V(8), Snow = V(9), Pop = V(10) };
            double solarHour = utc.TimeOfDay.TotalHours + p.Lon / 15;
            s.T = V(1) + p.City.dt + p.Series.swing * (1 - 0.4 * s.Clouds / 100) * Math.Cos(2 * Math.PI * (solarHour - 15) / 24);
            double e = s.Hum / 100 * 6.105 * Math.Exp(17.27 * s.T / (237.7 + s.T));
            s.Feels = s.T + 0.33 * e - 0.7 * s.Wind - 4;
            s.Elev = Sun.Elevation(p.Lat, p.Lon, utc);
            s.Uv = s.Elev <= 0 ? 0 : (int)Math.Round(12 * Math.Pow(Math.Sin(s.Elev * Math.PI / 180), 2) * (1 - 0.6 * s.Clouds / 100));
            int pc = (int)near[11], g = pc / 100;
            if (s.Snow >= 0.1)
            {
                s.Code = g == 6 ? pc : s.Snow < 1 ? 600 : s.Snow < 3 ? 601 : 602;
            }
            else if (s.Rain >= 0.1)
            {
                s.Code = g == 2 || g == 3 || g == 5 ? pc : s.Rain < 2.5 ? 500 : s.Rain < 7.6 ? 501 : 502;
            }
            else
            {
                s.Code = g == 7 ? pc : CloudCode(s.Clouds);
            }
            return s;
        }

        /// <summary>A Forecast entry for `hours` hours from utc: hourly (1), 3-hour (3) or a whole local day (daily).</summary>
        public object Entry(Place p, DateTime utc, int hours, bool daily)
        {
            var s = Enumerable.Range(0, hours).Select(k => At(p, utc.AddHours(k + 0.5))).ToList();
            int best = s.Max(x => Rank(x.Code));
            int code = best == 1 ? CloudCode(s.Average(x => x.Clouds))
                : s.Where(x => Rank(x.Code) == best).GroupBy(x => x.Code).OrderByDescending(x => x.Count()).First().Key;
            var local = ToLocal(p, utc);
            return new
            {
                localtime = Local(daily ? local.Date : local),
                temperature = F1(daily ? s.Max(x => x.T) : s.Average(x => x.T)),
                min_temp = F1(s.Min(x => x.T)),
                weathercode = code.ToString(Inv),
                description = data.Describe(code),
                partofday = daily || s[s.Count / 2].Elev > -0.833 ? "d" : "n",
                rain = F1(s.Sum(x => x.Rain)),
                snow = F1(s.Sum(x => x.Snow)),
                rainprobability = F0(s.Max(x => x.Pop)),
                uv = s.Max(x => x.Uv).ToString(Inv),
                windspeed = F1(s.Max(x => x.Wind)),
                windgust = F1(s.Max(x => x.Gust)),
                winddirection = Compass(s[s.Count / 2].Dir),
                childs = new object[0]
            };
        }

        /// <summary>The local day `offset` days after today, as a daily entry.</summary>
        public object Day(Place p, int offset)
        {
            var date = ToLocal(p, Now).Date.AddDays(offset);
            DateTime from = ToUtc(p, date), to = ToUtc(p, date.AddDays(1));
            return Entry(p, from, (int)Math.Round((to - from).TotalHours), true);
        }

        /// <summary>Rain or snow at the place within the next hours (10-minute steps).</summary>
        public bool RainSoon(Place p, int hours = 3) => Enumerable.Range(0, hours * 6 + 1).Select(k => At(p, Now.AddMinutes(10 * k))).Any(s => s.Rain >= 0.1 || s.Snow >= 0.1);

        public object Current(Place p, bool widget)
        {
            var c = At(p, Now);
            var local = ToLocal(p, Now);
            Sun.Times(p.Lat, p.Lon, local.Date, out DateTime rise, out DateTime set);
            Sun.Times(p.Lat, p.Lon, local.Date.AddDays(-1), out DateTime rise0, out DateTime set0);
            DateTime dayStart = ToUtc(p, local.Date), dayEnd = ToUtc(p, local.Date.AddDays(1));
            var temps = Enumerable.Range(0, (int)Math.Round((dayEnd - dayStart).TotalHours)).Select(k => At(p, dayStart.AddHours(k)).T).Append(c.T).ToList();
            var hour = Floor(Now, 60);
            int minutes = 0, icon = c.Code;
            if (c.Rain < 0.1 && c.Snow < 0.1)
            {
                for (int m = 1; m <= 60; m++)
                {
                    var s = At(p, Now.AddMinutes(m));
                    if (s.Rain >= 0.1 || s.Snow >= 0.1)
                    {
                        minutes = m;
                        icon = s.Code;
                        break;
                    }
                }
            }
            var step = Floor(Now, 5);
            return new
            {
                cityid = p.City.id,
                name = p.City.name,
                latitude = p.Lat,
                longitude = p.Lon,
                timezone = p.City.zone,
                localtime = Local(local),
                temperature = F1(c.T),
                feelslike = F1(c.Feels),
                hightemp = F1(temps.Max()),
                lowtemp = F1(temps.Min()),
                humidity = F0(c.Hum),
                pressure = F0(c.Pres),
                windspeed = F1(c.Wind),
                windgust = F1(c.Gust),
                winddirection = Compass(c.Dir),
                clouds = F0(c.Clouds),
                uv = c.Uv.ToString(Inv),
                weathercode = c.Code.ToString(Inv),
                description = data.Describe(c.Code),
                partofday = c.Elev > -0.833 ? "d" : "n",
                sunriseutc = Utc(rise),
                sunsetutc = Utc(set),
                daylength = (int)Math.Round((set - rise).TotalSeconds),
                daylengthdiff = (int)Math.Round(((set - rise) - (set0 - rise0)).TotalSeconds),
                rainforecast = RainSoon(p),
                rainalert = new { minutestorain = minutes, rainicon = icon },
                liverain = Enumerable.Range(0, widget ? 0 : 13).Select(k => new { timestamp = Unix(step.AddMinutes(5 * k)).ToString(Inv), rain = Math.Round(At(p, step.AddMinutes(5 * k)).Rain, 2) }).ToList(),
                forecast = Enumerable.Range(0, widget ? 24 : 48).Select(k => Entry(p, hour.AddHours(k), 1, false)).ToList(),
                forecast5d = Enumerable.Range(1, 5).Select(d => Day(p, d)).ToList(),
                severeAlerts = Alerts(p.Lat, p.Lon)
            };
        }

        public object Forecast(Place p)
        {
            var local = ToLocal(p, Now);
            var slots = new List<object>();
            for (var t = local.Date.AddHours(local.Hour / 3 * 3); t < local.Date.AddDays(5); t = t.AddHours(3))
            {
                slots.Add(Entry(p, ToUtc(p, t), 3, false));
            }
            return new { forecast3hours = slots, forecastdays = Enumerable.Range(0, 16).Select(d => Day(p, d)).ToList() };
        }

        /// <summary>Alerts whose area covers the point and whose validity has not ended, by start.</summary>
        public List<object> Alerts(double lat, double lon)
        {
            var hour = Floor(Now, 60);
            return data.Alerts.Where(a => hour.AddHours(a.untilHours) > Now && a.Covers(lat, lon)).OrderBy(a => a.fromHours)
                .Select(a => (object)new { a.id, a.alarmcode, a.severity, a.title, a.description, start_utc = Utc(hour.AddHours(a.fromHours)), end_utc = Utc(hour.AddHours(a.untilHours)) })
                .ToList();
        }

        /// <summary>The colour key of MapFragment's temperature circles: color_42 .. color_0, color_min2 .. color_min20, color_min21.</summary>
        public static string ColorKey(double t)
        {
            if (t < -20)
            {
                return "color_min21";
            }
            int k = Math.Clamp(2 * (int)Math.Round(t / 2), -20, 42);
            return k >= 0 ? "color_" + k : "color_min" + (-k);
        }
    }
}
