/*
 * Holds control helpers. The main one is an ObservableCollection that runs every change on the
 * main thread under a lock and reports exceptions to App Center instead of throwing them. The rest
 * are an Entry with two bindable numeric flags, a Button with a bindable text alignment, and empty
 * Slider and TimePicker subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace XF_BrileRix
{
    /// <summary>
    /// Changes made on the main thread run at once. Changes from any other thread are queued with
    /// BeginInvokeOnMainThread, so the call returns before the item is actually added, set, moved
    /// or removed.
    /// </summary>
    public class ThreadSafeBindableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        /// <summary>
        /// This field is static, so every instance with the same T shares one lock. Monitor locks
        /// can be re-entered, which lets AddRange and RemoveAll call Add and Remove while they hold
        /// the lock; those calls come back through the overrides here.
        /// </summary>
        static object _lockObj = new object();

        public ThreadSafeBindableCollection()
            : base()
        { }

        public ThreadSafeBindableCollection(List<T> list)
            : base(list)
        { }

        protected override void InsertItem(int index, T item)
        {
            if (MainThread.IsMainThread)
            {
                lock (_lockObj)
                {
                    try
                    {
                        base.InsertItem(index, item);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
            else
            {
                // Records whether the caller meant to append, because queued changes may alter
                // Count before this runs. For example, index 3 with Count 3 appends, and if Count
                // has reached 5 by then the item goes in at index 5.
                bool append = index == this.Count;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    lock (_lockObj)
                    {
                        try
                        {
                            if (append)
                            {
                                index = this.Count;
                            }
                            // An index beyond the current Count is dropped silently rather than
                            // thrown. For example, index 2 is skipped when Count has fallen to 1.
                            if (index <= this.Count)
                            {
                                base.InsertItem(index, item);
                            }
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// On either path the index is used as given, with no recheck, so an index out of range
        /// ends up in the catch and is reported.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            if (MainThread.IsMainThread)
            {

                lock (_lockObj)
                {
                    try
                    {
                        base.SetItem(index, item);

                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    lock (_lockObj)
                    {
                        try
                        {
                            base.SetItem(index, item);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                });
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (MainThread.IsMainThread)
            {

                lock (_lockObj)
                {
                    try
                    {
                        base.MoveItem(oldIndex, newIndex);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }

                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    lock (_lockObj)
                    {
                        try
                        {
                            base.MoveItem(oldIndex, newIndex);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                });
            }
        }
        protected override void RemoveItem(int index)
        {
            if (MainThread.IsMainThread)
            {

                lock (_lockObj)
                {
                    try
                    {
                        // Removal is skipped on an empty list; any other bad index throws and is
                        // reported.
                        if (this.Count > 0)
                        {
                            base.RemoveItem(index);
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }

                }
            }
            else
            {
                // The item is read on the calling thread, outside the lock. The queued step can
                // then find it again by value even after earlier queued changes have shifted its
                // position.
                T removed = this[index];
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    lock (_lockObj)
                    {
                        try
                        {
                            // If the collection holds equal items, IndexOf finds the first one,
                            // which need not be the one at the original index. If the item is
                            // already gone, -1 causes the removal to be skipped.
                            index = this.IndexOf(removed);
                            if (this.Count > 0 && index >= 0 && index < this.Count)
                            {
                                base.RemoveItem(index);
                            }
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                });
            }
        }

        protected override void ClearItems()
        {
            if (MainThread.IsMainThread)
            {

                lock (_lockObj)
                {
                    try
                    {
                        base.ClearItems();
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }

                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    lock (_lockObj)
                    {
                        try
                        {
                            base.ClearItems();
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Matches are copied to a list first, because removing items while enumerating the
        /// collection itself would throw. Each removal raises its own change notification.
        /// </summary>
        public void RemoveAll(Func<T, bool> match)
        {
            if (MainThread.IsMainThread)
            {
                lock (_lockObj)
                {
                    try
                    {
                        foreach (var activity in this
                                  .Where(match)
                                  .ToList())
                        {
                            base.Remove(activity);
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    lock (_lockObj)
                    {
                        try
                        {
                            foreach (var activity in this
                                      .Where(match)
                                      .ToList())
                            {
                                base.Remove(activity);
                            }
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }

                });
            }
        }

        /// <summary>
        /// Items are added one at a time through Add, so each raises its own notification. Off the
        /// main thread, newList is read when the queued step runs, not at the time of the call.
        /// </summary>
        public void AddRange(IList<T> newList)
        {
            if (MainThread.IsMainThread)
            {
                lock (_lockObj)
                {
                    try
                    {
                        foreach (var activity in newList)
                        {
                            base.Add(activity);
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    lock (_lockObj)
                    {
                        try
                        {
                            foreach (var activity in newList)
                            {
                                base.Add(activity);
                            }

                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                });

            }
        }

    }

    /// <summary>
    /// Adds two bindable flags, IsNumeric and NegativeValuesNumeric, both false by default; this
    /// class only stores them.
    /// </summary>
    public class CustomEntry : Entry
    {
        public bool IsNumeric
        {
            get { return (bool)GetValue(IsNumericProperty); }
            set { SetValue(IsNumericProperty, value); }
        }

        public static readonly BindableProperty IsNumericProperty =
            BindableProperty.Create("IsNumeric", typeof(bool), typeof(CustomEntry), false, BindingMode.OneWay, null);

        public bool NegativeValuesNumeric
        {
            get { return (bool)GetValue(IsNegativeValuesProperty); }
            set { SetValue(IsNegativeValuesProperty, value); }
        }

        /// <summary>
        /// The static field's name differs from the property, but the name registered here matches
        /// NegativeValuesNumeric, and that registered name is what bindings use.
        /// </summary>
        public static readonly BindableProperty IsNegativeValuesProperty =
            BindableProperty.Create("NegativeValuesNumeric", typeof(bool), typeof(CustomEntry), false, BindingMode.OneWay, null);
    }

    public class CustomSlider : Slider
    {
        public CustomSlider()
        {
        }
    }

    public class CustomTimepicker : TimePicker
    {
    }

    /// <summary>
    /// Adds a bindable HorizontalTextAlignment that defaults to Center; this class only stores the
    /// value.
    /// </summary>
    public class EvbevioButton : Button
    {
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(EvbevioButton), TextAlignment.Center, BindingMode.OneWay, null);

        public TextAlignment HorizontalTextAlignment
        {
            get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }
    }
}
