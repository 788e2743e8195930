/*
 * Pairs a private device id with timestamps keyed by integer.
 */
using System;
using System.Collections.Generic;

namespace SMART.Alerts.Service
{
    class ClosureSequence
    {
        private int DeviceId { get; set; }
        Dictionary<int, DateTime> _closureSequence = new Dictionary<int, DateTime>();

    }
}
