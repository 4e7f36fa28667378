/*
 * Groups a named list of clip view models and disposes them together.
 */
using System;
using System.Collections.Generic;

namespace WelteTra.Modules.TemplateModule.ViewModels
{
    public class StageViewModel:IDisposable
    {
        public string Name { get; set; }
        public List<ClipViewModel> Clips { get; set; }

        public StageViewModel() {
            Clips = new List<ClipViewModel>();
        }

        public StageViewModel(string name): this()
        {
            this.Name = name;
        }

        public void Dispose()
        {
            // After disposal Clips is null, which also makes a second Dispose call do nothing.
            if (Clips != null)
            {
                Clips.ForEach(a => a.Dispose());
                Clips = null;
            }
        }
    }
}
