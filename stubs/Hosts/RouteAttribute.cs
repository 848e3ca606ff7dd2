// Stand-in hosts: marks a static method Reply M(Call) as the service at a path.
using System;

namespace Hosts
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RouteAttribute : Attribute
    {
        public readonly string Path;

        public RouteAttribute(string path)
        {
            Path = path;
        }
    }
}
