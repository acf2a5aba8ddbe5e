using System;

namespace Garbera.Util
{
	public class MemoryManagement
	{
		/// <summary>
		/// Collects the garbage left by a run, so the hidden changer stays small between ticks.
		/// </summary>
		public static void FlushMemory()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}
	}
}
