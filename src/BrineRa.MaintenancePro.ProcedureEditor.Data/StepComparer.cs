using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
	/// <summary>
	/// A comparer which can be used to sort procedure steps by their step
	/// number.  
	/// </summary>
	public class StepComparer : IComparer<IProcedureStep>, IComparer
	{
		public int Compare(IProcedureStep x, IProcedureStep y)
		{
			// A null on either side compares equal to anything, so nulls are not ordered.
			if (x == null || y == null) return 0;
			if (System.Object.Equals(x.StepNumber, y.StepNumber)) { return 0; }

			// if one is not numbered, we always put the unnumbered one after the numbered one.
			else if (string.IsNullOrEmpty(x.StepNumber)) { return 1; }
			else if (string.IsNullOrEmpty(y.StepNumber)) { return -1; }

			var xParts = x.StepNumberParts;
			var yParts = y.StepNumberParts;

			for (var i = 0; i < Math.Min(xParts.Length, yParts.Length); i++)
			{
				if (xParts[i] < yParts[i]) { return -1; }
				if (xParts[i] > yParts[i]) { return 1; }
			}

			// When all shared parts match, the shorter number sorts first: parts [1,2] come before
			// [1,2,1]. Numbers with equal parts, such as "1.2" and "1.02", compare equal.
			return xParts.Length.CompareTo(yParts.Length);
		}

		public int Compare(object x, object y)
		{
			return Compare(x as IProcedureStep, y as IProcedureStep);
		}
	}
}
