/*
 * Defines the read-only view of a hub item: identity, names, type, age, validity and whether a
 * given CanDo action is permitted.
 */
using System;

namespace FendeVel.Platform.FedServer
{
    public interface IDataHubItem
    {
        // Retrieved Data
        Int32 FedServerID { get; }
        string Name { get; }
        string ParentName { get; }
        string Description { get; }
        ItemType ItemType { get; }
        string FullName { get; }
        TimeSpan Age { get; }
        bool IsValid { get; }
        Boolean Can(CanDo canDo);
    }
}
