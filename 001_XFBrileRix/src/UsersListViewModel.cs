/*
 * Keeps the users, with their fingerprints, NFC tags and keycodes, in a cross-thread bindable
 * collection and derives counts and filtered lists from it. The user whose Id is GenericUserId
 * stands apart: DefinedUsers, UserCount and the per-user totals leave it out, and
 * AnyNonDefinedAuthItem reports whether it holds any credential. Changed runs on every collection
 * change and whenever the list is replaced. The four sync flags combine into DataSync.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Microsoft.AppCenter.Crashes;

namespace XF_BrileRix
{
    public class UsersListViewModel : BaseViewModel
    {
        /// <summary>
        /// Id of the generic user, which stays in UserList but is filtered out of every user-facing
        /// list and count.
        /// </summary>
        private const int GenericUserId = 255;

        public UsersListViewModel()
        {
            this.UserList = new ThreadSafeBindableCollection<BrilerixUser>();
            BindingBase.EnableCollectionSynchronization(this.UserList, null, new CollectionSynchronizationCallback(ThreadSafeBindableCollectionCallback));
            UserList.CollectionChanged += UserList_CollectionChanged;
        }

        /// <summary>
        /// Raises notices for the list and every property derived from it. It is internal, so other
        /// code in the assembly can call it as well as the collection-change handler.
        /// </summary>
        internal void Changed()
        {
            OnPropertyChanged("UserList");
            OnPropertyChanged("UserCount");
            OnPropertyChanged("DefinedUsers");
            OnPropertyChanged("GenericUser");
            OnPropertyChanged("AnyNonDefinedAuthItem");
        }
        private void UserList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Changed();
        }

        private ThreadSafeBindableCollection<BrilerixUser> _userList;
        private bool _userDataSync;
        private bool _fingerDataSync;
        private bool _nfcDataSync;
        private bool _keycodeDataSync;

        public ThreadSafeBindableCollection<BrilerixUser> UserList
        {
            get
            {
                return _userList;
            }

            set
            {
                _userList = value;
                Changed();
            }
        }

        public BrilerixUser GetUserByName(string name)
        {
            // Ignores surrounding spaces and letter case under the current culture, so " Guest "
            // matches "guest". When names repeat, the first match wins. A null name, either passed
            // in or on a user, throws a NullReferenceException.
            return UserList.FirstOrDefault(u => String.Equals(u.Name.Trim(), name.Trim(), StringComparison.CurrentCultureIgnoreCase));
        }

        public BrilerixUser GetById(int userId)
        {
            try
            {
                // Any exception during the search is reported to App Center and turned into null.
                // Callers therefore cannot tell a failure from an Id that is not in the list.
                return UserList.FirstOrDefault(user => user.Id == userId);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }

        public void DeleteUserFromList(BrilerixUser cUser)
        {
            UserList.Remove(cUser);
        }

        public BrilerixUser GenericUser
        {
            get
            {
                return GetById(GenericUserId);
            }
        }

        /// <summary>
        /// Each use of GenericUser runs a new search by Id, so one read can search the list up to
        /// four times.
        /// </summary>
        public bool AnyNonDefinedAuthItem
        {
            get
            {
                if (GenericUser == null)
                {
                    return false;
                }
                else
                {
                    return GenericUser.FingerCount > 0 || GenericUser.NfcDeviceCount > 0 || GenericUser.KeyCodeCount > 0;
                }
            }
        }

        public List<BrilerixUser> DefinedUsers
        {
            get
            {
                if (UserList == null)
                { return null; }

                List<BrilerixUser> users;
                // Copies the users while holding the lock on the collection. The filter then runs
                // on that copy outside the lock, so the lock is held only for the copy.
                lock (UserList)
                {
                    users = new List<BrilerixUser>(UserList);
                }
                var userList = users
                    .Where(user => user.Id != GenericUserId).ToList();
                return userList;
            }
        }

        public bool DataSync
        {
            get
            {
                // Has no setter of its own, so each per-kind flag setter raises its notice.
                return _userDataSync || _fingerDataSync || _nfcDataSync || _keycodeDataSync;
            }
        }

        public bool UserDataSync
        {
            get
            {
                return _userDataSync;
            }

            set
            {
                _userDataSync = value;
                OnPropertyChanged("DataSync");
                OnPropertyChanged("UserDataSync");
                OnPropertyChanged("AnyNonDefinedAuthItem");
            }
        }

        public bool FingerDataSync
        {
            get
            {
                return _fingerDataSync;
            }

            set
            {
                _fingerDataSync = value;
                OnPropertyChanged("DataSync");
                OnPropertyChanged("FingerDataSync");
                OnPropertyChanged("AnyNonDefinedAuthItem");
            }
        }

        public bool NfcDataSync
        {
            get
            {
                return _nfcDataSync;
            }

            set
            {
                _nfcDataSync = value;
                OnPropertyChanged("DataSync");
                OnPropertyChanged("NfcDataSync");
                OnPropertyChanged("AnyNonDefinedAuthItem");
            }
        }

        public bool KeycodeDataSync
        {
            get
            {
                return _keycodeDataSync;
            }

            set
            {
                _keycodeDataSync = value;
                OnPropertyChanged("DataSync");
                OnPropertyChanged("KeycodeDataSync");
                OnPropertyChanged("AnyNonDefinedAuthItem");

                // Only the keycode flag also tells each user that sync state has changed.
                UserList.ForEach(u =>
                {
                    u.DataSyncChanged();
                });
            }
        }

        public int UserCount
        {
            // Counts defined users only. FingerprintCount, NfcDeviceCount and KeycodeCount include
            // the generic user, while UserFingerprintCount and UserAuthItemCount leave it out.
            get { return UserList.Count(u => u.Id != GenericUserId); }
        }

        public int FingerprintCount
        {
            get { return UserList.ToList().Sum(user => user.FingerprintCount); }
        }

        public int UserFingerprintCount
        {
            get
            {
                return UserList.ToList()
                    .Where(u => u.Id != GenericUserId)
                    .ToList()
                    .Sum(user => user.FingerprintCount);
            }
        }

        public int UserAuthItemCount
        {
            get
            {
                // Adds up the fingerprints, NFC devices and keycodes of defined users, each term
                // over its own copy of the list. For example, two users with 2 fingerprints and 1
                // tag each, plus a generic user with 3 keycodes, give 6.
                return UserList
                    .ToList()
                    .Where(u => u.Id != GenericUserId)
                    .ToList()
                    .Sum(user => user.FingerprintCount)
                    +
                    UserList
                    .ToList()
                    .Where(u => u.Id != GenericUserId)
                    .ToList()
                    .Sum(user => user.NfcDeviceCount)
                    +
                    UserList
                    .ToList()
                    .Where(u => u.Id != GenericUserId)
                    .ToList()
                    .Sum(user => user.KeyCodeCount);
            }
        }

        public int NfcDeviceCount
        {
            get { return UserList.ToList().Sum(user => user.NfcDeviceCount); }
        }

        public int KeycodeCount
        {
            get { return UserList.ToList().Sum(user => user.KeyCodeCount); }
        }

        /// <summary>
        /// Clears each finger's fingerprint list before clearing the user's finger list. The users
        /// themselves stay in UserList.
        /// </summary>
        public void DeleteUsersFingerPrints()
        {
            foreach (var user in UserList)
            {
                foreach (var finger in user.FingerList)
                {
                    finger.FingerprintList.Clear();
                }
                user.FingerList.Clear();
            }
        }

        public void DeleteUsersNfcs()
        {
            foreach (var user in UserList)
            {
                user.NfcDeviceList.Clear();
            }
        }

        public void DeleteUsersKeyCodes()
        {
            foreach (var user in UserList)
            {
                user.KeyCodeList.Clear();
            }
        }
    }
}
