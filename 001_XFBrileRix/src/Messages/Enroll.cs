/*
 * Enrollment record pairing an ID with a user ID and a creation time.
 */
using System;

namespace XF_BrileRix.Messages
{
    public class Enroll
    {
        public int ID { get; set; }
        public int UserID { get; set; }
        public DateTime created { get; set; }

        public Enroll()
        {
        }
    }
}
