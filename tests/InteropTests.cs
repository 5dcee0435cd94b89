/*
 * Checks by reflection that LgClientStartClass matches the _DLgClientStart dispinterface. The
 * class must have as many public declared instance methods as the interface has methods. Each
 * interface method must have an overload with the same parameter types, the same return type and
 * the same DispId.
 */
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using LGCLIENTSTARTLib;
using Xunit;

namespace Tests
{
    public class InteropTests
    {
        [Fact]
        public void DispIdsOfInterfaceAndClassAgree()
        {
            var members = typeof(_DLgClientStart).GetMethods();
            Assert.Equal(members.Length, typeof(LgClientStartClass).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Length);
            foreach (var m in members)
            {
                var impl = typeof(LgClientStartClass).GetMethod(m.Name, m.GetParameters().Select(p => p.ParameterType).ToArray());
                Assert.NotNull(impl);
                Assert.Equal(m.ReturnType, impl.ReturnType);
                // Single throws when a method has no DispIdAttribute, which fails the test just as
                // a differing value would.
                Assert.Equal(((DispIdAttribute)m.GetCustomAttributes(typeof(DispIdAttribute), false).Single()).Value,
                    ((DispIdAttribute)impl.GetCustomAttributes(typeof(DispIdAttribute), false).Single()).Value);
            }
        }
    }
}
