// Stand-in for InjectionLibrary's attribute. Its effect, a public Awake on TerrainObstacleTrigger,
// stands in the game stand-in.
namespace InjectionLibrary.Attributes
{
    [System.AttributeUsage(System.AttributeTargets.Interface)]
    public class InjectInterfaceAttribute : System.Attribute
    {
        public InjectInterfaceAttribute(System.Type target) { }
    }
}
