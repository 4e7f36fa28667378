/*
 * Carries a pause request's NotifyStatus flag and ExecFinish callback.
 */
using System;

namespace SelneTro.Bridge
{
    public class PauseRequestEntity
    {
        public bool NotifyStatus { get; set; }

        public Action ExecFinish { get; set; }
    }
}
