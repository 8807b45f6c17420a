using Volo.Abp;

namespace QuaviNia.XTime.DouYin.API;

/// <summary>
/// Stands in for ABP's unit-of-work and exception filters: the writes of one call commit together
/// or not at all, and a BusinessException is answered as 403 with ABP's error body.
/// </summary>
public class UnitOfWorkEndpointFilter : IEndpointFilter
{
    public async ValueTask<object?> InvokeAsync(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        var dbContext = context.HttpContext.RequestServices.GetRequiredService<APIDbContext>();
        await using var transaction = await dbContext.Database.BeginTransactionAsync();
        try
        {
            var result = await next(context);
            await dbContext.SaveChangesAsync();
            await transaction.CommitAsync();
            return result;
        }
        catch (BusinessException exception)
        {
            return Results.Json(new { error = new { code = exception.Code, message = exception.Message } }, statusCode: StatusCodes.Status403Forbidden);
        }
    }
}
