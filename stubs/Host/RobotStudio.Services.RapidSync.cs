// Host stand-in: RAPID synchronisation service the add-in creates at start-up.
using System;

namespace RobotStudio.Services.RapidSync
{
    public class RapidSyncService
    {
    }
}
