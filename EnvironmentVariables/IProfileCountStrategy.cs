/*
 * Contract for collecting parent and precursor identifiers, each marked identified or not, and
 * reporting sparse, full and all counts.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace EnvironmentVariables
{
    public interface IProfileCountStrategy
    {
        /// <summary>
        /// Bulk form of Add: one precursor id and flag shared by every parent id given.
        /// </summary>
        void AddRange(IEnumerable<String> parentIds, String precursorId, bool identified);
        void Add(String parentId, String precursorId, bool identified);
        void finishedRun(bool first);
        int SparseCount { get; }
        int FullCount { get; }
        int AllCount { get; }
        void Clear();
    }
}
