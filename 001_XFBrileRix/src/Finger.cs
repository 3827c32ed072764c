/*
 * Describes one enrolled finger of a user as an authentication item that owns its fingerprint
 * templates. Templates are added with either a given id or the next free one, and a duplicate id
 * is refused. The finger's admin status and its primary fingerprint id are derived from the
 * template list. The constructor registers that list with Xamarin.Forms collection synchronization
 * so bindings can access it from other threads.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;


namespace XF_BrileRix
{
    public class Finger : AuthenticationItem
    {
        /// <summary>
        /// Public field rather than property; every template lookup, count and admin check in this
        /// class reads this single list.
        /// </summary>
        public ThreadSafeBindableCollection<Fingerprint> FingerprintList = new ThreadSafeBindableCollection<Fingerprint>();
        
        public int FingerNo { get; set; }
        /// <summary>
        /// Built from the inherited Created timestamp, short date then short time in the current
        /// culture's formats.
        /// </summary>
        public override string DisplayName => Created.ToShortDateString() + " " + Created.ToShortTimeString();
        public int FingerprintId
        {
            get
            {
                // Id of the first template, or 0 when the list is empty, so an empty finger and a
                // template with id 0 look the same here.
                return FingerprintList.FirstOrDefault()?.Id ?? default(int);

            }
        }

        public Finger(int id, int fingerNo)
        {
            Id = id;
            FingerNo = fingerNo;
            Enabled = true;
            IconSource = "fingerprint_small";
            // With a null context, Xamarin.Forms invokes the callback around each access it makes
            // to the list.
            BindingBase.EnableCollectionSynchronization(FingerprintList, null, ThreadSafeBindableCollectionCallback);

        }


        public string getFingerDescription()
        {
            return getFingerDescription(FingerNo);
        }
        static string getFingerDescription(int selectedFinger)
        {

            // Finger numbers run 1 to 10, left pinky through right pinky; 0, negatives or anything
            // above 10 give null.
            switch (selectedFinger)
            {
                case 1: return "left pinky"; //Linke kleiner
                case 2: return "left ring";//Linke ring
                case 3: return "left middle";//Linke mittel
                case 4: return "left index";//Linke index
                case 5: return "left thumb";//Linke daumen
                case 6: return "right thumb";//Rechte daumen
                case 7: return "right index";//rechte index
                case 8: return "right middle";//rechte mittel
                case 9: return "right ring";//rechte rin
                case 10: return "right pinky";//rechte kleiner
                default: return null; //Not defined	    
            }
        }

        public int GetFingerprintCount()
        {
            return FingerprintList.Count;
        }

        /// <summary>
        /// A negative newId asks for auto-assignment: existing ids 2 and 5 give 6, and an empty
        /// list gives 0; a non-negative newId is used as is.
        /// </summary>
        public Fingerprint AddNewFingerprintTemplate(int newId)
        {
            int maxId = 0;

            if (newId < 0)
            {
                maxId = FingerprintList.Any() ? FingerprintList.Max(fp => fp.Id) + 1 : maxId;
            }
            else
            {
                maxId = newId;
            }

            // If the chosen id already exists, nothing is added and null is returned.
            if (!FingerprintList.Any(fp => fp.Id == maxId))
            {
                var newFP = new Fingerprint { Id = maxId };
                FingerprintList.Add(newFP);
                return newFP;

            }

            return null;

        }

        public Fingerprint GetFingerprintById(int fingerprintId)
        {
            return FingerprintList.FirstOrDefault(fp => fp.Id == fingerprintId);
        }

        /// <summary>
        /// True when any template is marked Admin; a finger with no templates is never admin.
        /// </summary>
        public override bool IsAdmin => FingerprintList.Any(fp => fp.Admin);


        /// <summary>
        /// Adds without the duplicate-id check that AddNewFingerprintTemplate performs.
        /// </summary>
        public void AddFingerprintTemplate(Fingerprint newFP)
        {
            FingerprintList.Add(newFP);
        }
    }
}
