using System.Collections.Generic;
using Xamarin.Forms;


namespace XF_BrileRix
{
    /// <summary>
    /// List with all Fingerprints 
    /// </summary>
    public class FingersListViewModel : BaseViewModel
    {
        public FingersListViewModel()
        {
        }



    }
}
