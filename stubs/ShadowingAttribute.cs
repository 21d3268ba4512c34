// Stand-in for ShadowingAttribute of Visual Studio's old QualityTools unit test framework, which no
// package that restores serves: it marks what an accessor shadows, by name.
namespace Microsoft.VisualStudio.TestTools.UnitTesting
{
    using System;

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ShadowingAttribute : Attribute
    {
        public ShadowingAttribute(string value)
        {
        }
    }
}
