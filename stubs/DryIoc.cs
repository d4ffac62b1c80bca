// Stand-in for the DryIoc types that src/DryIoc/DryIoc.cs names and the ImTools package
// does not hold. They are empty declarations: nothing in the program calls them.
namespace DryIoc
{
    public class Factory { }

    public class ReflectionFactory : Factory { }

    public class Request { }

    public class Rules { }

    public class FactoryMethod { }

    public class ServiceRegistrationInfo { }

    public interface IScope { }

    public interface IScopeContext { }

    public enum RegistrySharing { }

    public enum IfAlreadyRegistered { }

    public enum IfUnresolved { }
}
