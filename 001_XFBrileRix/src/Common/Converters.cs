/*
 * Value converters for Xamarin.Forms bindings: boolean inversion, list emptiness, null checks,
 * upper-casing, enum to int and enum to name mapping, and multi-binding AND and OR over booleans.
 * The single-value converters also implement IMarkupExtension and return themselves from
 * ProvideValue, so XAML can create one inline instead of referencing a resource. Each class stands
 * alone and holds no state between calls.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Common {
  public class InverseBool : IValueConverter, IMarkupExtension {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // Only a boxed bool is flipped; null and values of other types pass through unchanged, and
      // ConvertBack behaves the same way.
      if (value != null && value is bool)
        return !(bool)value;
      return value;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      if (value != null && value is bool)
        return !(bool)value;
      return value;
    }

    public object ProvideValue(IServiceProvider serviceProvider) => this;
  }

  public class EmptyList : IValueConverter, IMarkupExtension {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // value must be a non-null IList, since anything else makes the cast or Count throw;
      // ConvertBack hands the value back unchanged.
      return ((IList)value).Count == 0;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return value;
    }

    public object ProvideValue(IServiceProvider serviceProvider) => this;
  }

  public class NotEmptyList : IValueConverter, IMarkupExtension {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // Mirrors EmptyList with the same IList precondition, giving true for one or more items.
      return ((IList)value).Count > 0;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return value;
    }

    public object ProvideValue(IServiceProvider serviceProvider) => this;
  }

  public class NotNullConverter : IValueConverter, IMarkupExtension {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      return value != null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      // Converting back applies the same test again, so it reports whether the target-side value
      // is non-null rather than recovering a source value.
      return Convert(value, targetType, parameter, culture);
    }

    public object ProvideValue(IServiceProvider serviceProvider) => this;
  }

  public class IsNullConverter : IValueConverter, IMarkupExtension {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      return value == null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      // As in NotNullConverter, converting back repeats the null test.
      return Convert(value, targetType, parameter, culture);
    }

    public object ProvideValue(IServiceProvider serviceProvider) => this;
  }

  public class StringToUpperConverter : IValueConverter, IMarkupExtension {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

      // Only strings are upper-cased, and string.ToUpper() uses the thread's current culture, not
      // the culture argument; other values pass through. ConvertBack always yields null.
      if (value != null && value is string)
        return ((string)value).ToUpper();
      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return null;
    }

    public object ProvideValue(IServiceProvider serviceProvider) => this;
  }

  /*
   * https://xamarinhelp.com/xamarin-forms-multibinding/
   * This is a simple MultiBinding converter which allows you to pass an array of (theoretically) anything
   * into the converter. It then checks if all the bools inside the array are true. 
   * If any of them are not true or are not a bool they are evaluated as false. 
   * If you wanted an OR-esque converter instead of an AND-esque you could of course change it, though you would then
   * need to figure out a way to differentiate between the two in the markup.
   * */
  public class AllTrueMultiConverter : IMultiValueConverter {

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
      // Returns false unless bool can be assigned to the target type, so only bool or object
      // targets get a real result. A null array gives false, while an empty array gives true
      // because no item fails.
      if (values == null || !targetType.IsAssignableFrom(typeof(bool)))
        return false;

      // Each item must be a boxed true; the first null, non-bool or false item gives false.
      // Example: {true, true} gives true, {true, "x"} gives false.
      foreach (var value in values) {
        bool? val;
        if (value is bool) val = (bool)value;
        else return false;
        if (val == false) return false;
      }
      return true;
    }

    /// <summary>
    /// Only a true value can be spread back: it returns one true per target type, provided each
    /// target accepts bool. A false value, a non-bool value or an incompatible target yields null.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
      bool? val;
      if (value is bool) val = (bool)value;
      else return null;
      if (targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool)))) return null;

      return val == true ? targetTypes.Select(t => (object)true).ToArray
                                       () : null;
    }
  }

    public class IntEnumConverter : IValueConverter, IMarkupExtension {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes value straight to int, which the runtime allows for a boxed enum whose
            // underlying type is int; null, or an enum with another underlying type, throws.
            return (int)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An int becomes a value of the targetType enum, whether or not that number is
            // defined.
            if (value is int) {
                return Enum.ToObject(targetType, value);
            }

            // Any other non-null value is looked up by name. GetEnumNames and GetEnumValues list
            // their entries in the same order, so the value at the name's position in one array is
            // the matching enum value in the other.
            if (value != null) {
                var index = targetType.GetEnumNames().IndexOf(value);
                var enumValue = targetType.GetEnumValues().GetValue(index);
                return Enum.ToObject(targetType, enumValue);
            }

            // Null yields the int 0, not an enum value.
            return 0;
        }
        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class EnumToStringConverter : IValueConverter, IMarkupExtension {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Calls Enum.GetName on the value's runtime type. Null (GetType throws) or a non-enum
            // value (GetName rejects it) lands in the catch and gives an empty string. An enum
            // number with no defined name gives null.
            try {
                return Enum.GetName(value.GetType(), value);
            } catch {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class MultipleOrConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Reads only the first two values. Each must be a bool or null, because the nullable
            // cast throws on other types, and fewer than two values throws on indexing. A null on
            // either side gives false even when the other side is true.
            var first = (bool?)values[0];
            var second = (bool?)values[1];
            if (!first.HasValue)
                return false;
            if (!second.HasValue)
                return false;
            return first.Value || second.Value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Going back to what you had isn't supported.");
        }
    }


    public class MultipleAndConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A single binding returns its bool as is, or null when it is null; a non-bool value
            // throws on the cast.
            if (values.Length == 1) {
                if (values[0] == null)
                    return null;
                return ((bool?)values[0]).Value;
            }

            // With two or more values only the first two are combined, and a null in either gives
            // false. Example: {true, false, x} gives false, {true, true} gives true.
            var first = (bool?)values[0];
            var second = (bool?)values[1];
            if (!first.HasValue)
                return false;
            if (!second.HasValue)
                return false;
            return first.Value && second.Value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Going back to what you had isn't supported.");
        }

    }
}
