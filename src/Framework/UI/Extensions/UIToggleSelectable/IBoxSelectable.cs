/*
 * Declares what box-selectable objects expose: settable selected and pre-selected flags, plus
 * their Transform.
 */
#pragma warning disable CS0219, CS0168, CS0162, CS0067, CS0414	//Unused variable warnings

namespace UnityEngine.UI.Extensions{
    public interface IBoxSelectable
    {
        bool selected { get; set; }
        bool preSelected { get; set; }
        Transform transform { get; }
    }
}
