/*
 * Records who invited a user: the inviter arrives as a personal mystery code, and the user owning
 * that code becomes the InviterUserId of a new relationship row.
 */
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Enum.MysteryCode;
using QuaviNia.XTime.Site.Exceptions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.User.Manager;

public class UserRelationshipsManager : ITransientDependency
{
    private readonly IRepository<MysteryCodes, Guid> _mysteryCodesRepository;
    private readonly IRepository<UserRelationships, Guid> _userRelationshipsRepository;

    public UserRelationshipsManager(IRepository<MysteryCodes, Guid> mysteryCodesRepository, IRepository<UserRelationships, Guid> userRelationshipsRepository)
    {
        _mysteryCodesRepository = mysteryCodesRepository;
        _userRelationshipsRepository = userRelationshipsRepository;
    }

    /// <summary>
    /// The inviter is the inviter's personal code.
    /// </summary>
    public async Task<UserRelationships> CreateAsync(Guid userId, string inviter)
    {
        // Matching is on the exact Code text and the Personal type; codes of any other type are
        // not accepted as invitations.
        var inviterCode = await _mysteryCodesRepository.FirstOrDefaultAsync(x => x.Code == inviter && x.Type == MysteryCodeType.Personal);
        if (inviterCode is null)
        {
            // An unknown code ends the call with a Site:DataNotExists error, which the host's
            // filter answers as 403 without committing.
            throw new DataNotExistsErrorException(nameof(inviter));
        }
        return await _userRelationshipsRepository.InsertAsync(new UserRelationships
        {
            Id = Guid.NewGuid(),
            UserId = userId,
            InviterUserId = inviterCode.UserId,
        });
    }
}
