/*
 * Application clients: each stored row keeps its settings as JSON text, and the admin service
 * reads one row by id and returns it with that text parsed into an ApplicationClientConfig. The
 * repository interface adds nothing to the generic repository; its EF Core class runs on the
 * DbContext the container supplies, which the host resolves to its scoped SQLite context.
 */
using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application.Config;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Application;

public class ApplicationClients
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The JSON of an <see cref="ApplicationClientConfig"/>.
    /// </summary>
    public string? Config { get; set; }
}

/// <summary>
/// What callers get: the row with Config already parsed, or null when the column is empty.
/// </summary>
public class ApplicationClientDto
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public ApplicationClientConfig? Config { get; set; }
}

public interface IApplicationClientsRepository : IRepository<ApplicationClients, Guid>
{
}

public class EfCoreApplicationClientsRepository : EfCoreRepository<ApplicationClients, Guid>, IApplicationClientsRepository
{
    public EfCoreApplicationClientsRepository(DbContext dbContext) : base(dbContext)
    {
    }
}

public interface IApplicationClientsAdminAppService
{
    Task<ApplicationClientDto?> GetAsync(Guid id);
}

public class ApplicationClientsAdminAppService : ApplicationService, IApplicationClientsAdminAppService
{
    private readonly IApplicationClientsRepository _applicationClientsRepository;

    public ApplicationClientsAdminAppService(IApplicationClientsRepository applicationClientsRepository)
    {
        _applicationClientsRepository = applicationClientsRepository;
    }

    /// <summary>
    /// Null when there is no such client.
    /// </summary>
    public async Task<ApplicationClientDto?> GetAsync(Guid id)
    {
        var applicationClient = await _applicationClientsRepository.FirstOrDefaultAsync(x => x.Id == id);
        // Null or blank column text gives a null Config; text that is not valid JSON makes the
        // deserializer throw.
        return applicationClient is null ? null : new ApplicationClientDto
        {
            Id = applicationClient.Id,
            Name = applicationClient.Name,
            Config = JsonHelper.Deserialize<ApplicationClientConfig>(applicationClient.Config),
        };
    }
}
