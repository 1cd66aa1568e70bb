/*
 * Holds one System.Threading.Timer for later restarts. SetTimer must run before StartTimer, which
 * changes the stored timer's due time and period.
 */
using System.Threading;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    internal static class Timer
    {
        private static System.Threading.Timer timer;


        public static void SetTimer(System.Threading.Timer timer)
        { 
            Timer.timer = timer;
        }

        public static void StartTimer(int dueTime, int period)
        {
            timer.Change(dueTime, period);
        }



    }
}
