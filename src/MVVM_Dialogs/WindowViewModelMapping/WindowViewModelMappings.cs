/*
 * A fixed table pairs each dialog view model type with the window type that DialogService creates
 * for it.
 */
using System;
using System.Collections.Generic;
using CeilingMonitor.View;
using CeilingMonitor.ViewModel;

namespace MVVM_Dialogs.WindowViewModelMapping
{
    /// <summary>
    /// The application's dialog view model types and the windows that show them.
    /// </summary>
    public class WindowViewModelMappings : IWindowViewModelMappings
    {
        private readonly Dictionary<Type, Type> mappings = new Dictionary<Type, Type>
        {
            { typeof(PatientDetailsEditorViewModel), typeof(PatientDetailsEditor) },
            { typeof(ReadingEditorViewModel), typeof(ReadingsEditorView) },
            { typeof(OptionsPasswordViewModel), typeof(OptionsPasswordView) },
            { typeof(OptionsEditorViewModel), typeof(OptionsEditorView) },
            { typeof(HelpViewModel), typeof(HelpView) },
            { typeof(BackgroundCheckerViewModel), typeof(BackgroundCheckerView) }
        };

        public Type GetWindowTypeFromViewModelType(Type viewModelType)
        {
            // The dictionary indexer matches exact types: an unlisted type, including a subclass
            // of a listed one, throws KeyNotFoundException, and null throws ArgumentNullException.
            return mappings[viewModelType];
        }
    }
}
