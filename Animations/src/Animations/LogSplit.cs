/*
 * Raises the log-split event for the log when anything listens, and finishes at once without
 * animating.
 */
using UnityEngine;

namespace Animations
{
    public class LogSplit : PieceAnimation
    {
        Log log;

        public LogSplit(Log log) : base(log) {
            this.log = log;
        }

        protected override void OnPlay()
        {
            if (Events.logSplit != null) Events.logSplit(log);

            Finish();
        }
    }

}
