/*
 * Produces a named distributed lock for callers to acquire and release.
 */
using Medallion.Threading;
using Microsoft.Extensions.Options;

namespace QuaviNia.XTime.DouYin.API.DistributedLock;

public interface IDistributedLockFactory
{
    IDistributedLock Create(string lockName);
}
