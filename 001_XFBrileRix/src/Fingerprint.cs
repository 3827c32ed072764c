/*
 * Holds one fingerprint template's own flags. Relay, timer, enabled and finger-number settings are
 * not stored on the template but read from the owning Finger, found by scanning every user from
 * DataController on each call. When no finger holds a template with this Id, the accessors fall
 * back to false, null or 0.
 */
using System;
using System.Linq;

namespace XF_BrileRix
{
    public class Fingerprint
    {
        public int Id { get; set; }
        public bool Admin { get; set; }
        public bool MarkedForDelete { get; set; }
        public DateTime Created { get; set; }

        public bool MainDoorRelay()
        {
            return getOwnerFinger()?.MainDoorRelay ?? false;
        }

        public bool UserRelay()
        {
            return getOwnerFinger()?.UserRelay ?? false;
        }

        public int? TimerId()
        {
            return getOwnerFinger()?.TimerID;
        }

        public bool Enabled()
        {
            return getOwnerFinger()?.Enabled ?? false;
        }

        public int FingerNo()
        {
            return getOwnerFinger()?.FingerNo ?? 0;
        }

        /// <summary>
        /// Matches by Id alone, so the first finger across all users holding that id wins.
        /// </summary>
        public Finger getOwnerFinger()
        {
            return DataController.getAllUsers()
                .SelectMany(user => user.FingerList)
                .FirstOrDefault(finger => finger.FingerprintList.Any(fp => fp.Id == Id));
        }

        public BrilerixUser getOwnerUser()
        {
            return DataController.getAllUsers()
                .FirstOrDefault(user => user.FingerList
                    .Any(finger => finger.FingerprintList
                        .Any(fp => fp.Id == Id)));
        }
    }
}
