// Replacement for the parts of Emgu CV that the library calls (Emgu CV is served by no registry
// here): the listing of an image's exposable methods and the type chosen for a generic argument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Emgu.CV.Structure;

namespace Emgu.CV.Reflection
{
    /// <summary>Marks an image method that may be offered as an operation; Category is its menu path.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExposableMethodAttribute : Attribute
    {
        public string Category { get; set; }
    }

    public static class ReflectIImage
    {
        /// <summary>The exposable methods of the image, each keyed by its '|' separated menu path.</summary>
        public static IEnumerable<KeyValuePair<string, MethodInfo>> GetImageMethods(IInputArray image)
        {
            foreach (MethodInfo method in image.GetType().GetMethods())
            {
                ExposableMethodAttribute attribute = method.GetCustomAttribute<ExposableMethodAttribute>();
                if (attribute != null)
                    yield return new KeyValuePair<string, MethodInfo>(attribute.Category, method);
            }
        }
    }

    /// <summary>The type picked for one generic argument of a method.</summary>
    public class GenericParameter
    {
        public GenericParameter(Type selectedType)
        {
            SelectedType = selectedType;
        }

        public Type SelectedType { get; set; }

        /// <summary>The types an argument may take: the colours for a colour argument, else byte.</summary>
        public static Type[] Choices(Type genericArgument)
        {
            return genericArgument.GetGenericParameterConstraints().Contains(typeof(IColor))
                ? new[] { typeof(Bgr), typeof(Gray) }
                : new[] { typeof(byte) };
        }

        public override string ToString() => SelectedType.Name;
    }
}
