/*
 * A list of checks that adds lookup by id, returning the first check whose Id matches exactly, or
 * null if none does.
 */
using System.Collections.Generic;

namespace ElriFen.SharePointInstaller.SystemCkeck
{
    public class SystemCheckList : List<CheckBase>
    {

        public CheckBase this[string id]
        {
            get
            {
                foreach (CheckBase theCheck in this)
                {
                    if (theCheck.Id == id)
                        return theCheck;
                }
                return null;
            }
        }

    }
}
