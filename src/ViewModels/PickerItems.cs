/*
 * Lists three picker choices: Both, Shift or Table.
 */
using Prepare_v2.Model;

namespace Prepare_v2.ViewModels
{
    public enum PickerItems
    {
        Both,
        Shift,
        Table
    }
}
