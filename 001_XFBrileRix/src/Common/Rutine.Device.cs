/*
 * Rutine members that need the reader model (BrilerixDoorDevice); apart from Rutine.cs so the byte
 * helpers build without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XF_BrileRix.Common
{
    public static partial class Rutine
    {
        /// <summary>True when no saved reader has this name yet (case ignored).</summary>
        public static bool ValidateUsernameExist(string name, List<BrilerixDoorDevice> devices)
        {
            return !devices.Any(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
