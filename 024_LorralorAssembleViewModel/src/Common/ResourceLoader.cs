/*
 * Builds a relative resource URI from a project selector and a resource name and loads the
 * component through WPF's Application.LoadComponent, returning null when no path can be built.
 */
using System;
using System.Windows;

namespace Lorralor.Assemble.ViewModel.Common
{
    public static class ResourceLoader
    {
        /// <summary>
        /// Loads the resource.
        /// </summary>
        /// <param name="sourceProject">The source project.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns></returns>
        public static object LoadResource(Project sourceProject, string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                return null;
            }

            string poi = string.Empty;

            // Only Project.UI sets a base path; every other project leaves it empty, so the method
            // returns null for them.
            switch (sourceProject)
            {
                case Project.UI:
                    poi = string.Format(j.eq(-1740059065), Globals.ResourceName);
                    break;
                case Project.ViewModel:
                    break;
                case Project.Common:
                    break;
                case Project.Controls:
                    break;
                case Project.ModulManager:
                    break;
                case Project.SchemaManager:
                    break;
                case Project.LogicDesigner:
                    break;
                case Project.VisualDesigner:
                    break;
            }

            // Also catches an empty Globals.ResourceName in the UI case as well as any project
            // without a path.
            if (string.IsNullOrEmpty(poi))
            {
                return null;
            }

            poi = string.Format(j.eq(-1740060103), poi, resourceName);
            // LoadComponent throws if the URI does not name a resource in the application, so a
            // wrong name fails here rather than returning null.
            return Application.LoadComponent(new Uri(poi, UriKind.Relative));
        }
    }
}
