/*
 * Contract for stopping work, either as an event handler or directly.
 */
using System;

namespace ProteomicsTools.GOClustering
{
	interface IAbortable
	{
		void abort(object sender, EventArgs e);
		void abort();
	}
}
