/*
 * Code Contracts contract class tied to IWindowViewModelMappings by ContractClassFor. It is
 * abstract and internal, so it is never instantiated directly.
 */
using CeilingMonitor.View;
using CeilingMonitor.ViewModel;
using MVVM_Dialogs.Service;
using System;

namespace MVVM_Dialogs.WindowViewModelMapping
{
    [System.Diagnostics.Contracts.ContractClassFor(typeof(IWindowViewModelMappings))]
    internal abstract class IWindowViewModelMappingsContract : IWindowViewModelMappings
    {
        #region IWindowViewMappings Members

        public Type GetWindowTypeFromViewModelType(Type viewModelType)
        {
            return null;
        }

        #endregion
    }
}
