/*
 * Watches the distance between the current location and a home point taken from the first stored
 * door reader whose open mode isn't manual, and publishes the geofence status through
 * MessagingCenter. GeoAsync handles each location reading: it loads the home point, starts or
 * stops tracking, compares the distance with GeofenceRadious and sends a GeofenceEvent. After each
 * event it sends, CheckGeoInterval picks a new polling interval and broadcasts it as
 * GeoDynamicInterval. That interval comes either from the distance bands built by InitCircles,
 * which must run first, or from a run of identical readings. currentGetRequestInterval,
 * currentDistance2Home and the reading list carry state between calls.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XF_BrileRix.Messages;
using Xamarin.Essentials;
using Xamarin.Forms;
using MC = XF_BrileRix.Evbevio.MessageCenterMsgs;


namespace XF_BrileRix.Common {
  /// <summary>
  /// One distance band: fromDistance is inclusive, toDistance is exclusive, and requestInterval is
  /// the polling interval sent while the distance falls inside the band.
  /// </summary>
  class GeoCircles {
    public int fromDistance { get; set; }
    public int toDistance { get; set; } = 100;
    public int requestInterval { get; set; } = 10000;
  }

  public class Geofence {
    Location HomeLocation { get; set; }

    const int GeofenceOutConfirmationsNo = 3; // stevilo geo readingov, kolikokrat morata biti zapored status izven 

    /// <summary>
    /// Counts consecutive outside readings. Any inside reading resets it to 0, and it is never
    /// capped, so once it reaches the confirmation count every further outside reading is sent.
    /// </summary>
    int GeofenceOutCounter;

    /// <summary>
    /// Distance passed to the previous CheckGeoInterval call; the band search runs only when the
    /// new distance differs from it.
    /// </summary>
    int currentDistance2Home;

    public int GeofenceRadious { get; set; } = 100;
    /// <summary>
    /// Stays -1 until the first distance is computed, so error events sent before then report -1.
    /// </summary>
    int DistanceToHomeLocation { get; set; } = -1;
    bool IsInsideGeofence { get; set; }

    int insideGeofenceInterval = 300000;
    const int minGeoRequestInterval = 10000;
    List<GeoCircles> lCircles = new List<GeoCircles>();
    /// <summary>
    /// Interval last stored by the band search or the reading check; it starts at
    /// minGeoRequestInterval, which the constructor also broadcasts.
    /// </summary>
    int currentGetRequestInterval = 10000;

    /// <summary>
    /// Sets a log file path with a timestamp suffix and broadcasts the minimum interval, so polling
    /// starts at the shortest interval before any distance is known.
    /// </summary>
    public Geofence() {
      DataController.logFilePath_Geo = System.IO.Path.Combine(DataController.SystemSettings.DeviceDownloadDir, "GEOServiceLog" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");

      DodajNaDebugListo("Zagnan ob " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));

      var geoMessage = new GeoDynamicInterval();
      geoMessage.interval = minGeoRequestInterval;
      MessagingCenter.Send(geoMessage, MC.GeoDynamicInterval.ToString());

    }


    /// <summary>
    /// Rebuilds the band table from scratch, so calling it again after changing GeofenceRadious
    /// takes effect. Bands are listed in order of distance and CheckGeoInterval takes the first
    /// match. CheckLast10Readings also reads index 5 as the interval to use when readings stop
    /// changing.
    /// </summary>
    public void InitCircles() {

      lCircles.Clear();

      var circle = new GeoCircles();
      circle.fromDistance = 0;
      // The first band reaches twice the radius; with the default radius of 100 it covers 0 to 199
      // m and keeps the minimum interval.
      circle.toDistance = GeofenceRadious*2;
      circle.requestInterval = minGeoRequestInterval;
      lCircles.Add(circle);

      var circle2 = new GeoCircles();
      circle2.fromDistance = GeofenceRadious * 2;
      circle2.toDistance = 1000;
      circle2.requestInterval = 15000;
      lCircles.Add(circle2);

      var circle3 = new GeoCircles();
      circle3.fromDistance = 1000;
      circle3.toDistance = 2500;
      circle3.requestInterval = 25000;
      lCircles.Add(circle3);

      var circle4 = new GeoCircles();
      circle4.fromDistance = 2500;
      circle4.toDistance = 5000;
      circle4.requestInterval = 40000;
      lCircles.Add(circle4);


      var circle5 = new GeoCircles();
      circle5.fromDistance = 5000;
      circle5.toDistance = minGeoRequestInterval;
      circle5.requestInterval = 150000;
      lCircles.Add(circle5);


      var circle6 = new GeoCircles();
      circle6.fromDistance = minGeoRequestInterval;
      circle6.toDistance = 30000;
      circle6.requestInterval = 300000;
      lCircles.Add(circle6);

      var circle7 = new GeoCircles();
      circle7.fromDistance = 30000;
      circle7.toDistance = 60000;
      circle7.requestInterval = 600000;
      lCircles.Add(circle7);

      var circle8 = new GeoCircles();
      circle8.fromDistance = 60000;
      // The upper bound of the last band catches every distance from 60000 m up to 99999998 m.
      circle8.toDistance = 99999999;
      circle8.requestInterval = 1200000;
      lCircles.Add(circle8);

    }

    /// <summary>
    /// Chooses and broadcasts the polling interval for one sent reading. Inside the geofence it
    /// consults only the identical-readings check and sends that result every time without storing
    /// it. Outside, a changed distance is matched against the bands, and a band whose interval
    /// differs is sent, stored and ends the call. Otherwise the identical-readings check decides,
    /// and only a changed result is sent.
    /// </summary>
    void CheckGeoInterval(int distance2Home) {
      try {
        int newInterval = currentGetRequestInterval; 
        if (IsInsideGeofence) {
          newInterval = CheckLast10Readings(distance2Home);

          var geoMessage1 = new GeoDynamicInterval();
          geoMessage1.interval = newInterval;
          MessagingCenter.Send(geoMessage1, MC.GeoDynamicInterval.ToString());
          return;
        }

        //Glede na oddaljenost od HomeLocation
        if (currentDistance2Home != distance2Home) {
          foreach (var circle in lCircles) {
            // The loop does not stop at a matching band whose interval is unchanged, so control
            // then reaches the reading check below. Example: with the current interval at 15000, a
            // new distance of 1500 falls in the 1000 to 2500 band, so 25000 is sent and stored.
            if (distance2Home >= circle.fromDistance & distance2Home < circle.toDistance) {
              var newIntervalOut = circle.requestInterval;
              if (currentGetRequestInterval != newIntervalOut) {

                var geoMessage1 = new GeoDynamicInterval();
                geoMessage1.interval = newIntervalOut;
                MessagingCenter.Send(geoMessage1, MC.GeoDynamicInterval.ToString());
                currentGetRequestInterval = newIntervalOut;
                DodajNaDebugListo("Nov geofencerequest interval: " + newIntervalOut.ToString() + "Distance2Home: " + distance2Home.ToString());
                return;
              }

            }

          }

        }

        //Checkiram 5 vzorcev
        newInterval = CheckLast10Readings(distance2Home);
        if (currentGetRequestInterval != newInterval) {
          var geoMessage1 = new GeoDynamicInterval();
          geoMessage1.interval = newInterval;
          MessagingCenter.Send(geoMessage1, MC.GeoDynamicInterval.ToString());
          currentGetRequestInterval = newInterval;
          DodajNaDebugListo("Nov geofencerequest interval na osnovi 10 zadnjih vzorcev: " + newInterval.ToString() + "Distance2Home: " + distance2Home.ToString());
        }
        return;

      } catch (Exception ex) {
        DodajNaDebugListo("Napaka CheckGeoInterval " + ex.Message);
        Crashes.TrackError(ex);
      } finally {
        // Runs on every exit, including the early returns and after a caught exception, so the
        // next call compares against this distance.
        currentDistance2Home = distance2Home;
      }
    }

    //Preverim ali so ZADNJI vzorci enakega intervala- ce so se pogoji za spreminjanje intervala spremenili
    List<int> last10Readings = new List<int>();//v ta list hranimo zadnjih 10 readingov distance to home
    /// <summary>
    /// Keeps at most the five newest distances. When the list holds five equal distances, it
    /// returns the sixth band's interval if the current interval is shorter, and clears the list so
    /// five more readings are needed. Example: current 15000 and readings 420, 420, 420, 420, 420
    /// give 300000. If InitCircles has not run, lCircles[5] throws, the catch logs it and the
    /// current interval is returned.
    /// </summary>
    int CheckLast10Readings(int newReading) {
      int newInterval = currentGetRequestInterval;
      try{
        last10Readings.Add(newReading);
        if (last10Readings.Count > 5) {
          last10Readings.RemoveAt(0);
        }
        //Ce je samo isti readingi v zadnjih 5 zaporednih reading glede na trenutni interval, potem spremenimo interval na najvisji 
        if (last10Readings.Count >= 5 && CheckIfAllElementsAreEqual(last10Readings)) {
          if (currentGetRequestInterval < lCircles[5].requestInterval) {
            newInterval = lCircles[5].requestInterval;
          }
          last10Readings.Clear();
        }
      } catch (Exception ex) {
        DodajNaDebugListo("Napaka pri CheckLast10Readings " + ex.Message);
        Crashes.TrackError(ex);
      }
      return newInterval;
    }

    //Pomozna funkcija, ki preveri, ali so vsi elementi lista enaki
    bool CheckIfAllElementsAreEqual(List<int> numbers) {
      // Compares every item with the first. An empty list makes numbers[0] throw, which is caught
      // and yields true, but the only caller passes at least five items.
      try {
        var firstElement = numbers[0];
        for (int i = 1; i < numbers.Count; i++) {
          if (numbers[i] != firstElement) {
            return false;
          }
        }
      } catch (Exception ex) {
        DodajNaDebugListo("Napaka pri CheckIfAllElementsAreEqual " + ex.Message);
        Crashes.TrackError(ex);
      }
      return true;
    }

    void DodajNaDebugListo(string inPrm) {
    }

    /// <summary>
    /// Preverim ali mamo potencialno home lokacijo, to naredimo samo na zacetku.
    /// </summary>
    private async Task CheckHomeLocationAsync(int ponovitev) {
      // Takes the home point from the first reader whose open mode isn't manual, and only a
      // non-zero latitude counts as set. Otherwise it reloads the local reader list and calls
      // itself again after 3 s, for ponovitev 0 through 9, so there are at most ten retries and
      // about 30 s in total. When no such reader exists, the list is reloaded once if empty, with
      // no retry, and HomeLocation keeps its previous value.
      try {
        using (var cDevice = DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.FirstOrDefault(d => d.DoorOpenMode != DoorOpenType.Manual)) {
          if (cDevice != null) {
            if (cDevice.Latitude != 0) {
              HomeLocation = new Location(cDevice.Latitude, cDevice.Longitude);
            } else {
              HomeLocation = null;
              if (HomeLocation == null && ponovitev < 10) {
                DodajNaDebugListo($"ponavljam pridobivanje HOME lokacije {ponovitev}");
                await Task.Delay(3000);
                DataController.ReaderConnection.BrilerixDoorDevices.LoadDoorDeviceListLocal();
                await CheckHomeLocationAsync(ponovitev + 1);
              }
            }
          } else {
            DodajNaDebugListo("Na seznamu ni nobene naprave z odpiranjem != Manual");
            if (DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Count == 0) {
              DodajNaDebugListo("Pridobivanje seznama shranjenih citalcev!");
              DataController.ReaderConnection.BrilerixDoorDevices.LoadDoorDeviceListLocal();
            }

          }
        }


      } catch (Exception ex) {
        DodajNaDebugListo("Napaka pri CheckHomeLocation " + ex.Message);
        Crashes.TrackError(ex);
      }

    }
    /// <summary>
    /// Handles one location update. Because it is async void, callers cannot await it, so every
    /// exception is caught here and sent as a GeofenceEvent carrying an Error text. The home lookup
    /// runs on every call, before tracking is started or stopped.
    /// </summary>
    public async void GeoAsync() {

      DodajNaDebugListo("GeoAsync Start");
      // izracunat distanco in prevert ce je znotraj mojega geofence
      // V BLE posiljat le v primeru spremembe geofence statusa. IN (opcijsko) vsakih xxx sec. pri spremembi obstojecemu geofence status pa ne
      try {
        await CheckHomeLocationAsync(0);

        // Without a home point, tracking is stopped and an event is sent with distance 0 and the
        // last known inside flag.
        if (HomeLocation == null) {
          MessagingCenter.Send(new LocationListener(), MC.StopGeoLocationTracking.ToString(), "STOP");
          MessagingCenter.Send(new GeofenceEvent {
            IsInsideGeofence = IsInsideGeofence,
            Distance = 0,
            Speed = 0,
            Error = "Home lokacija ni pridobljena1"
          }, MC.GeofenceStatus.ToString());
          DodajNaDebugListo($"Lokacija home = null - location tracking zaustavljen");
          return;
        }

        MessagingCenter.Send(new LocationListener(), MC.StartGeoLocationTracking.ToString(), "START");
        var geofenceLkLocation = HomeLocation;
        
        if (DataController.CurrentLocation != null) {
          // Distance is rounded to whole metres; with the default radius of 100, a distance of 99
          // counts as inside and 100 as outside.
          DistanceToHomeLocation = (int)Math.Round(getDistance(DataController.CurrentLocation, geofenceLkLocation));

          var speedKMH= MS2KMH(DataController.CurrentLocation.Speed);
          IsInsideGeofence = DistanceToHomeLocation < GeofenceRadious;

          //geo cone 
          if (!IsInsideGeofence)
            GeofenceOutCounter++;
          else
            GeofenceOutCounter = 0;

          // An inside reading is always sent, but an outside one only after three in a row.
          // Example: outside, outside, outside sends on the third call and on every later outside
          // call, while an inside reading in between resets the count. IsInsideGeofence is updated
          // even when nothing is sent.
          if (GeofenceOutCounter >= GeofenceOutConfirmationsNo || IsInsideGeofence) {

            DodajNaDebugListo($"Lokacija poslana v BLE! Home lat/long {HomeLocation.Latitude}/{HomeLocation.Longitude}  Current lat/long {DataController.CurrentLocation.Latitude}/{DataController.CurrentLocation.Longitude}  Dist:" + DistanceToHomeLocation.ToString("N0") + "m IsInsideGeofence: " + IsInsideGeofence.ToString() + "  RequestInterval:" + currentGetRequestInterval.ToString() + " Accuracy:" + DataController.CurrentLocation.Accuracy.ToString() + "  Speed:" + DataController.CurrentLocation.Speed.ToString());
            MessagingCenter.Send(new GeofenceEvent {
              IsInsideGeofence = IsInsideGeofence,
              Distance = DistanceToHomeLocation,
              Speed = speedKMH,
              Accuracy = DataController.CurrentLocation.Accuracy ?? 0,
              Error = ""
            }, MC.GeofenceStatus.ToString());
            // The interval is reconsidered only for readings that were sent.
            CheckGeoInterval(DistanceToHomeLocation);
          } else {
            DodajNaDebugListo("Lokacija NI poslana v BLE! GeofenceOutCounter"+ GeofenceOutCounter.ToString()+ " IsInsideGeofence"+ IsInsideGeofence.ToString());
          }
        } else {
          DodajNaDebugListo($"Lokacija current = null");
          // With no current fix, the previous distance and inside flag are reported together with
          // an error text.
          MessagingCenter.Send(new GeofenceEvent {
            IsInsideGeofence = IsInsideGeofence,
            Distance = DistanceToHomeLocation,
            Speed = 0,
            Accuracy = 0,
            Error = "Trenutna lokacija ni prodobljena2."
          }, MC.GeofenceStatus.ToString());
        }

      } catch (Exception ex) {
        DodajNaDebugListo("Napaka pri GeoAsync " + ex.Message);
        MessagingCenter.Send(new GeofenceEvent {
          IsInsideGeofence = IsInsideGeofence,
          Distance = DistanceToHomeLocation,
          Speed =0,
          Error = "[GEO] error: " + ex.Message
        }, MC.GeofenceStatus.ToString());
        Crashes.TrackError(ex);
      }


    }

    /// <summary>
    /// Great-circle distance by the spherical law of cosines. The central angle is turned into
    /// degrees, multiplied by 60 nautical miles per degree, then by 1.1515 to get statute miles,
    /// then converted to metres. One degree of arc gives 60 × 1.1515 × 1.609344 × 1000 ≈ 111,189 m.
    /// A caught exception is logged and returns 0.
    /// </summary>
    double getDistance(Location p1, Location p2) {
        try {
        // Equal points return 0 before Acos runs, because rounding could push the cosine just
        // above 1 and give NaN.
        if (p1.Latitude == p2.Latitude && p1.Longitude == p2.Longitude) {
          return 0;
        }
        var theta = p1.Longitude - p2.Longitude;
        var dist = Math.Sin(deg2rad(p1.Latitude)) * Math.Sin(deg2rad(p2.Latitude)) + Math.Cos(deg2rad(p1.Latitude)) * Math.Cos(deg2rad(p2.Latitude)) * Math.Cos(deg2rad(theta));
        dist = Math.Acos(dist);
        dist = rad2deg(dist);
        dist = dist * 60 * 1.1515;
        dist = dist * 1.609344 * 1000; // meters
        return dist;
      } catch (Exception ex) {
        DodajNaDebugListo("Napaka pri getDistance " + ex.Message);
        Crashes.TrackError(ex);
        return 0;
      }
    }
    double deg2rad(double deg) {
      return ((deg * Math.PI) / 180);
    }
    double rad2deg(double rad) {
      return (rad / Math.PI * 180);
    }

    /// <summary>
    /// Converts metres per second to km/h and treats a missing speed as 0; for example, 10 m/s
    /// gives 36.
    /// </summary>
    double MS2KMH(double? speed) {
      var s = speed == null ? 0 : speed;
      var z = (double)(s * 3.6);
      if (z == 0)
        return 0;
      return z;
    }



  }
}
