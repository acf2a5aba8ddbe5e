/*
 * Declares four void event delegates with the standard sender and EventArgs signature, so one
 * handler method can be attached to any of them.
 */
using System;

namespace Garbera.Util.Threading
{
    public delegate void WorkCompleteEvent(object sender, EventArgs e);
    public delegate void WorkStartedEvent(object sender, EventArgs e);
    public delegate void WorkStoppedEvent(object sender, EventArgs e);
    public delegate void TaskCompleteEvent(object sender, EventArgs e);
}
