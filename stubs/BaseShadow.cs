// Stand-in for BaseShadow of Visual Studio's old QualityTools unit test framework, which no
// package that restores serves: only the members that the generated accessors use.
namespace Microsoft.VisualStudio.TestTools.UnitTesting
{
    public class BaseShadow
    {
        protected PrivateObject m_privateObject;

        public BaseShadow(PrivateObject privateObject)
        {
            m_privateObject = privateObject;
        }

        public object Target
        {
            get { return m_privateObject.Target; }
        }
    }
}
