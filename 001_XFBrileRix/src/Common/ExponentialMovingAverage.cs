/*
 * Keeps an exponentially smoothed average: the first Add takes the reading as is, and each later
 * reading moves the average toward itself by Alpha of the gap.
 */
using System;
using System.Xml.Serialization;


namespace XF_BrileRix.Common {
  public class ExponentialMovingAverage {
    double _alpha;
    double _average;
    bool _initialized;

    [XmlIgnore]
    public double Alpha {
      get {
        return _alpha;
      }

      set {
        // Both ends are excluded, because 0 would freeze the average and 1 would just copy the
        // newest reading.
        if (value <= 0 || value >= 1)
          throw new ArgumentException("Vrednost mora biti v območju med 0 in 1", "value");
        _alpha = value;
      }
    }
    public void Reset() {
      _average = 0;
      _initialized = false;
    }

    public void Add(double newValue) {
      if (!_initialized) {
        _average = newValue;
        _initialized = true;
      } else
        _average = _alpha * newValue + (1f - _alpha) * _average;
    }

    public double ComputeAverage() {
      return _average;
    }

  }
}
