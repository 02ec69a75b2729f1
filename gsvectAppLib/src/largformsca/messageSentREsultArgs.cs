/*
 * Event data carrying an integer result for messageSentREsultHandler subscribers; the only value
 * raised here is 0, from imagesScanLibraryService.sendfilePathScansioni.
 */
using System;

namespace largformsca
{
    #region messaggiservercsca
    public class messageSentREsultArgs : EventArgs
    {
        private int result;

        public messageSentREsultArgs(int s)
        {
            result = s;
        }

        public int Result
        {
            get
            {
                return result;
            }

            set
            {
                result = value;
            }
        }
    }
    #endregion messaggiservercsca
}
