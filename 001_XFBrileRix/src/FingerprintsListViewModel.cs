using System.Collections.Generic;
using Xamarin.Forms;


namespace XF_BrileRix
{
    /// <summary>
    /// List with all Fingerprints 
    /// </summary>
    public class FingerprintsListViewModel : BaseViewModel
    {
        /// <summary>
        /// Das ist die interne Struktur wie eine Fingerprint-Datei aufgebaut ist
        /// </summary>
        public ThreadSafeBindableCollection<Fingerprint> Fingerprints { get; set; }


        public FingerprintsListViewModel()
        {
            Fingerprints = new ThreadSafeBindableCollection<Fingerprint>();

            Xamarin.Forms.BindingBase.EnableCollectionSynchronization(Fingerprints, null, ThreadSafeBindableCollectionCallback);
            Fingerprints.CollectionChanged += Fingerprints_CollectionChanged;
        }

        /// <summary>
        /// When the collection changes, inform also the fingers that the collection changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Fingerprints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Fingerprints");
        }


    }
}
