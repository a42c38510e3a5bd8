// 替身(stand-in)：CommonServiceLocator 1.x 的 Microsoft.Practices.ServiceLocation.ServiceLocator。
// 注册表只有 2.x(命名空间不同)，这里只有控制器调用的成员，交给 MVC 的 DependencyResolver。
using System.Web.Mvc;

namespace Microsoft.Practices.ServiceLocation
{
    public class ServiceLocator
    {
        public static ServiceLocator Current { get; } = new ServiceLocator();

        public T GetInstance<T>()
        {
            return DependencyResolver.Current.GetService<T>();
        }
    }
}
