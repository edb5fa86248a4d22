/*
 * Drives an ExclusiveMenuLease through a lock that the test grants by hand: the request callback
 * given in Acquire stores a Grant action instead of granting at once. Held, Current and Opened
 * record whether the lock is held, whether the request still counts when granted, and how often
 * the open callback ran.
 */
using System;
using Pathoschild.Stardew.ChestsAnywhere.Framework;
using Xunit;

namespace FjordStorage.Tests;

/// <summary>The menu lease behind the shipping bin's shared lock, with a lock granted when the test says.</summary>
public class ExclusiveMenuLeaseTests
{
    private readonly ExclusiveMenuLease<object> Lease = new();
    private readonly object Waiting = new();
    private readonly object Menu = new();
    private bool Held;
    /// <summary>
    /// Starts true, so a grant opens the menu unless a test marks the request stale.
    /// </summary>
    private bool Current = true;
    private int Opened;
    private Action Grant;

    [Fact]
    public void GrantWhileCurrentOpensTheMenuAndHolds()
    {
        Assert.True(this.Acquire());
        // Until Grant runs, the lease is expected to wait in PENDING.
        Assert.Equal("PENDING", this.Lease.State);
        this.Grant();
        Assert.Equal(1, this.Opened);
        Assert.True(this.Held);
        Assert.True(this.Lease.Owns(this.Menu));
        Assert.False(this.Acquire());
    }

    [Fact]
    public void StaleGrantReleasesAndOpensNothing()
    {
        this.Acquire();
        Assert.False(this.Acquire());
        // After Cancel, a late grant is expected to release the lock rather than open.
        this.Lease.Cancel();
        this.Grant();
        Assert.False(this.Held);

        // A request that is no longer current when granted must release, open nothing and return
        // to IDLE.
        this.Current = false;
        this.Acquire();
        this.Grant();
        Assert.False(this.Held);
        Assert.Equal(0, this.Opened);
        Assert.Equal("IDLE", this.Lease.State);
    }

    [Fact]
    public void ThrowingOpenReleases()
    {
        // The exception passes out of Grant, and the lease must still release and go IDLE.
        this.Acquire(() => throw new InvalidOperationException());
        Assert.Throws<InvalidOperationException>(this.Grant);
        Assert.False(this.Held);
        Assert.Equal("IDLE", this.Lease.State);
    }

    [Fact]
    public void UpdateWithAnotherMenuReleasesAndReplaceMenuRetargets()
    {
        this.Acquire();
        this.Grant();
        object nested = new();
        this.Lease.ReplaceMenu(nested);
        this.Lease.Update(nested);
        Assert.True(this.Lease.Owns(nested));

        // Once the menu is replaced, the original menu counts as another menu and ends the lease.
        this.Lease.Update(this.Menu);
        Assert.False(this.Held);
        Assert.False(this.Lease.Owns(nested));
    }

    /// <summary>
    /// Grant sets Held before calling acquired, as a lock reports success only once held; failed is
    /// never called here.
    /// </summary>
    private bool Acquire(Func<object> open = null) => this.Lease.TryAcquire(
        this.Waiting,
        open ?? (() => { this.Opened++; return this.Menu; }),
        (acquired, failed) => this.Grant = () => { this.Held = true; acquired(); },
        () => this.Current,
        () => this.Held,
        () => this.Held = false);
}
