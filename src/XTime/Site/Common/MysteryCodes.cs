/*
 * Mystery codes: the stored row, and an admin service that builds one from the create input,
 * taking owner, type and expiry as given, choosing the Code itself, writing the config list as
 * JSON text and taking the Id from its GuidGenerator.
 */
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Common.Admin.Dtos;
using QuaviNia.XTime.Site.Enum.MysteryCode;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Common;

public class MysteryCodes
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public string Code { get; set; } = string.Empty;

    public MysteryCodeType Type { get; set; }

    public DateTime ExpirationDate { get; set; }

    /// <summary>
    /// The JSON of the code's config list.
    /// </summary>
    public string? Config { get; set; }
}

public interface IMysteryCodesAdminAppService
{
    Task<MysteryCodes> InsertAsync(MysteryCodesCreateDto input);
}

public class MysteryCodesAdminAppService : ApplicationService, IMysteryCodesAdminAppService
{
    private readonly IRepository<MysteryCodes, Guid> _mysteryCodesRepository;

    public MysteryCodesAdminAppService(IRepository<MysteryCodes, Guid> mysteryCodesRepository)
    {
        _mysteryCodesRepository = mysteryCodesRepository;
    }

    /// <summary>
    /// Stores the code under a new random Code that no stored code has.
    /// </summary>
    public async Task<MysteryCodes> InsertAsync(MysteryCodesCreateDto input)
    {
        string code;
        do
        {
            // Letters and digits give 62 symbols, so there are 62^8, about 2.2 × 10^14, codes, and
            // a repeated draw is rare.
            code = RandomHelper.RandomStr(8, true);
        }
        while (await _mysteryCodesRepository.FirstOrDefaultAsync(x => x.Code == code) is not null);

        // The repository only adds the entity to the context; the host's unit-of-work filter saves
        // and commits it after the call.
        return await _mysteryCodesRepository.InsertAsync(new MysteryCodes
        {
            Id = GuidGenerator.Create(),
            UserId = input.UserId,
            Code = code,
            Type = input.Type,
            ExpirationDate = input.ExpirationDate,
            Config = JsonHelper.SerializeObject(input.Config),
        });
    }
}
