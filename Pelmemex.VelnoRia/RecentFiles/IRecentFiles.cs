/*
 * Declares the recent-files contracts: a list that takes additions and removals and exposes a
 * removal event, a hook for registering item-click handlers, and the delegate types those events
 * use.
 */
using System;

namespace Pelmemex.VelnoRia.RecentFiles {
    public interface IRecentFiles {

        void Add(string filename);
        void Remove(object sender, string filename);

        event RecentFilesRemovedEventHandler RecentFilesRemovedEvent;

    }


    public interface IRegisterItemClickEvent {
        void RegisterItemClickEvent(RecentFilesProvider recentFilesProvider, RecentFilesItemClickEventHandler recentFilesItemClickHandler);
    }


    public delegate void OnEventHubRecentFilesChanged(object sender, EventArgs arg);
    public delegate void RecentFilesRemovedEventHandler(object sender, RecentFilesRemovedEventArgs e);
    public delegate void RecentFilesItemClickEventHandler(object sender, RecentFilesItemClickEventArgs e);
}
