/*
 * Stores each payment's owning client and platform signing key, and serves them by payment id: the
 * public service asks the repository for the first payment with that id and copies its client id
 * and key into a PaymentDto.
 */
using QuaviNia.XTime.Site.Application.Public.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Application;

public class Payments
{
    public Guid Id { get; set; }

    public Guid ClientId { get; set; }

    /// <summary>
    /// Base64 SubjectPublicKeyInfo of the platform key that signs this payment's callbacks.
    /// </summary>
    public string? PublicKey { get; set; }
}

public interface IPaymentsPublicAppService
{
    Task<PaymentDto?> GetCreateOrderPayments(Guid paymentId);
}

public class PaymentsPublicAppService : ApplicationService, IPaymentsPublicAppService
{
    private readonly IRepository<Payments, Guid> _paymentsRepository;

    public PaymentsPublicAppService(IRepository<Payments, Guid> paymentsRepository)
    {
        _paymentsRepository = paymentsRepository;
    }

    /// <summary>
    /// Null when there is no such payment.
    /// </summary>
    public async Task<PaymentDto?> GetCreateOrderPayments(Guid paymentId)
    {
        var payment = await _paymentsRepository.FirstOrDefaultAsync(x => x.Id == paymentId);
        // A payment without a PublicKey still yields a DTO with a null key, so callers must check
        // the key as well as the result.
        return payment is null ? null : new PaymentDto { ClientId = payment.ClientId, PublicKey = payment.PublicKey };
    }
}
