using System;
using System.Diagnostics.Contracts;

namespace MVVM_Dialogs.WindowViewModelMapping
{
    /// <summary>
    /// Gives the window type that shows a dialog view model type.
    /// </summary>
    [ContractClass(typeof(IWindowViewModelMappingsContract))]
    public interface IWindowViewModelMappings
    {
        Type GetWindowTypeFromViewModelType(Type viewModelType);
    }
}
