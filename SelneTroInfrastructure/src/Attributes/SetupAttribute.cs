using System;

namespace SelneTro.Infrastructure.Attributes
{
    /// <summary>
    /// Marks the constructor the shell builds a module with, its parameters taken from the service container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class SetupAttribute : Attribute
    {
    }
}
