// Plain stand-in for ABP's sign-in and permission pieces (Volo.Abp.Security, Volo.Abp.Authorization, not
// served here): the current principal is whatever Change set for the running flow; the current user is read
// from its NameIdentifier claim. ABP's interceptors and web pipeline, which enforce [Authorize], are not rebuilt.
using System;
using System.Security.Claims;
using System.Threading;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Security.Claims;

namespace Volo.Abp.Security.Claims
{
    public interface ICurrentPrincipalAccessor
    {
        ClaimsPrincipal? Principal { get; }

        IDisposable Change(ClaimsPrincipal principal);
    }

    public class CurrentPrincipalAccessor : ICurrentPrincipalAccessor, ISingletonDependency
    {
        private readonly AsyncLocal<ClaimsPrincipal?> _principal = new();

        public ClaimsPrincipal? Principal => _principal.Value;

        public IDisposable Change(ClaimsPrincipal principal)
        {
            var parent = _principal.Value;
            _principal.Value = principal;
            return new DisposeAction(() => _principal.Value = parent);
        }
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }

        bool IsAuthenticated { get; }
    }

    public class CurrentUser : ICurrentUser, ITransientDependency
    {
        private readonly ICurrentPrincipalAccessor _principalAccessor;

        public CurrentUser(ICurrentPrincipalAccessor principalAccessor)
        {
            _principalAccessor = principalAccessor;
        }

        public Guid? Id => Guid.TryParse(_principalAccessor.Principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : null;

        public bool IsAuthenticated => Id.HasValue;
    }
}

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException : AbpException
    {
        public AbpAuthorizationException(string message)
            : base(message)
        {
        }
    }
}
