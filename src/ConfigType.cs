/*
 * Three config kinds; Any has value 0, so it is the default.
 */
namespace AppearancePlus
{ 
    public enum ConfigType
    {
        Any,
        DynamicBone,
        Slider,
    }
}
