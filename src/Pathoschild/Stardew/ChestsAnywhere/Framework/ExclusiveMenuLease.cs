using System;

namespace Pathoschild.Stardew.ChestsAnywhere.Framework;

/// <summary>Owns one logical viewer and its identity-checked pending item lock.</summary>
internal sealed class ExclusiveMenuLease<TMenu>
    where TMenu : class
{
    /*********
    ** Fields
    *********/
    private bool Pending;
    private bool Held;
    private bool Cancelled;
    private TMenu Menu;
    private Func<bool> IsHeld;
    private Action Release;
    /*********
    ** Accessors
    *********/
    /// <summary>The current lease state.</summary>
    public string State => this.Pending
        ? this.Cancelled ? "CANCELLED" : "PENDING"
        : this.Held
            ? "HELD"
            : "IDLE";

    /*********
    ** Methods
    *********/
    /// <summary>Does this lease own the active menu and its base-game freeze?</summary>
    public bool Owns(TMenu menu)
    {
        return this.Held && ReferenceEquals(this.Menu, menu) && this.IsHeld();
    }

    /// <summary>Request an initiator-owned freeze before replacing a menu.</summary>
    public bool TryAcquire(TMenu waitingMenu, Func<TMenu> openMenu, Action<Action, Action> request, Func<bool> isCurrent, Func<bool> isHeld, Action release)
    {
        // Only one request or open viewer at a time; a second call is refused rather than queued.
        if (this.Pending || this.Held)
            return false;

        this.Pending = true;
        this.Cancelled = false;
        // Holds the waiting menu until the grant arrives, so Update can tell whether the request
        // is still current.
        this.Menu = waitingMenu;
        this.IsHeld = isHeld;
        this.Release = release;
        request(
            () =>
            {
                this.Pending = false;
                try
                {
                    // The callback can arrive after Cancel or after another menu took over, so the
                    // lock must still be held and the request still current before anything opens.
                    if (!this.Cancelled && isCurrent() && isHeld())
                    {
                        // This can throw. Own the base-game freeze as soon as the
                        // candidate exists so every rejection/exception path releases it.
                        this.Held = true;
                        this.Menu = openMenu();
                    }
                }
                catch
                {
                    // Clearing Held before rethrowing lets the finally block release the lock
                    // taken for the failed open.
                    this.Held = false;
                    throw;
                }
                finally
                {
                    // Runs on every exit path: cancelled, stale, rejected or thrown. If the lock
                    // was granted but not kept, it is handed back here.
                    if (!this.Held && isHeld())
                        release();
                }
            },
            () =>
            {
                // Cancellation performed by exec for an older menu; never release here.
                // A newer viewer may already own the shared reservation.
                this.Pending = false;
                // Only marks the request as dead; the grant callback checks this flag and releases
                // its own lock.
                this.Cancelled = true;
            }
        );
        return true;
    }

    /// <summary>Retarget an owned lease after the current override replaces the shared base-game menu.</summary>
    public void ReplaceMenu(TMenu menu)
    {
        if (this.Held && this.IsHeld())
            this.Menu = menu;
    }

    /// <summary>Cancel stale proof after a replacement, and release only an exact owned reservation.</summary>
    public void Update(TMenu menu, bool isCurrent = true)
    {
        // Override comparison must be exact.
        if (!isCurrent || !ReferenceEquals(this.Menu, menu) || this.Held && !this.IsHeld())
            this.Cancel();
    }

    /// <summary>Cancel a pending request and explicitly release a stale owned reservation.</summary>
    public void Cancel()
    {
        this.Cancelled = true;
        // Release only while this lease still holds the lock, so a lock taken over by a newer
        // viewer is left alone.
        if (this.Held && this.IsHeld())
            this.Release();
        this.Held = false;
    }
}
