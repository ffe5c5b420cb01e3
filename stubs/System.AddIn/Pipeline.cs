// Stand-in for the pipeline and contract types of System.AddIn / System.AddIn.Contract (absent from Mono):
// the attributes that mark each pipeline segment, IContract and the lifetime plumbing of ContractBase /
// ContractHandle. Only the members this code base uses.
using System.Collections.Generic;

namespace System.AddIn
{
    /// <summary>Marks an add-in class; Name and Version become the AddInToken's.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public AddInAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string Publisher { get; set; }
    }
}

namespace System.AddIn.Contract
{
    /// <summary>Base of every contract that crosses the add-in boundary.</summary>
    public interface IContract
    {
        int AcquireLifetimeToken();
        void RevokeLifetimeToken(int token);
    }
}

namespace System.AddIn.Pipeline
{
    using System.AddIn.Contract;

    /// <summary>Marks an add-in view (AddInViews folder).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class AddInBaseAttribute : Attribute { }

    /// <summary>Marks a contract (Contracts folder).</summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class AddInContractAttribute : Attribute { }

    /// <summary>Marks an add-in-side adapter (AddInSideAdapters folder): view to contract.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAdapterAttribute : Attribute { }

    /// <summary>Marks a host-side adapter (HostSideAdapters folder): contract to host view.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HostAdapterAttribute : Attribute { }

    /// <summary>Default IContract implementation: hands out and takes back lifetime tokens.</summary>
    public class ContractBase : IContract
    {
        private readonly HashSet<int> _tokens = new HashSet<int>();
        private int _next;

        public int AcquireLifetimeToken()
        {
            lock (_tokens)
            {
                _tokens.Add(++_next);
                return _next;
            }
        }

        public void RevokeLifetimeToken(int token)
        {
            lock (_tokens)
            {
                if (!_tokens.Remove(token))
                    throw new InvalidOperationException("Unknown lifetime token " + token);
            }
        }
    }

    /// <summary>Holds a lifetime token on a contract until disposed.</summary>
    public class ContractHandle : IDisposable
    {
        private IContract _contract;
        private readonly int _token;

        public ContractHandle(IContract contract)
        {
            if (contract == null) throw new ArgumentNullException(nameof(contract));
            _contract = contract;
            _token = contract.AcquireLifetimeToken();
        }

        public void Dispose()
        {
            if (_contract == null) return;
            _contract.RevokeLifetimeToken(_token);
            _contract = null;
        }
    }
}
