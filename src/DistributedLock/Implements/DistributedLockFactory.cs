/*
 * Hands out file-based locks kept in the process's working directory, so only processes sharing
 * that directory's file system coordinate through them.
 */
using System;
using System.IO;
using Medallion.Threading;
using Medallion.Threading.FileSystem;
using Microsoft.Extensions.Options;

namespace QuaviNia.XTime.DouYin.API.DistributedLock.Implements;

public class DistributedLockFactory : IDistributedLockFactory
{
    private readonly DirectoryInfo _lockFileDirectory = new(Environment.CurrentDirectory);

    public IDistributedLock Create(string lockName)
    {
        return new FileDistributedLock(_lockFileDirectory, lockName);
    }
}
