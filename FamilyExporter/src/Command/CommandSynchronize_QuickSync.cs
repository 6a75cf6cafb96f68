using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CALVIRA;
using GlassHouseClient;
using GlassHouseClient.Token;
using ProjectInfo = GlassHouseClient.ProjectInfo;

namespace FamilyExporter.Command
{
    /// <summary>
    /// Quick sync of a model file without a window (RevitDBApp): the file is opened and exported to
    /// XML with the settings stored in it, then uploaded to the Glasshouse project named by ghProject
    /// (its id or number and name), else to the project the model is linked to: into the model it is
    /// linked to there, or as a new model named after the file, which its settings then keep.
    /// </summary>
    public class CommandSynchronize_QuickSync
    {
        /// <summary>
        /// Opens rvtPath itself and always closes it in the finally block. The file is saved on
        /// close only when a new model was created and recorded in its settings.
        /// </summary>
        public static Result Execute_App(Application app, ref string message, ElementSet elements, string rvtPath, string ghProject)
        {
            Document doc = app.OpenDocumentFile(rvtPath);
            bool linkNewModel = false;
            try
            {
                // Loading is silent because no window is shown. Missing settings, invalid settings
                // or no login end the run with Failed and a message.
                if (!GHSettings.LoadSettings(null, doc, LoadingType.Silent) || !GHSettings.Instance.IsValid() || !Utils.CheckIsLoggedIn())
                {
                    message = "No Glasshouse settings or login: set them with Settings and Login.";
                    return Result.Failed;
                }
                DocumentSettings settings = GHSettings.Instance.CurrentDocSetting;
                ProjectInfo project = settings.ProjectInfo;
                if (!string.IsNullOrEmpty(ghProject))
                {
                    // The project list is fetched first. ghProject may be either the id or the
                    // number-and-name text, and the first match wins.
                    GHSettings.GetProjectIDs();
                    project = GHSettings.Instance.ProjectInfos.FirstOrDefault(p => p.id == ghProject || p.NumberName == ghProject);
                }
                if (project == null)
                {
                    message = "No Glasshouse project " + ghProject + " to sync " + doc.Title + " with.";
                    return Result.Failed;
                }
                // The linked model is reused only when the chosen project is the one the settings
                // link to. Otherwise a new model is created in the chosen project.
                ModelInfo model = project.id == settings.ProjectInfo?.id ? settings.Model : null;
                string key = GHSettings.Instance.GetDecodedApiKey();
                var client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), true);
                CommandUtility.property_sets = client.GetPropertySetsObject(new ProjectToken { Token = key, ProjectId = project.id });

                var util = new CommandUtility(doc);
                string modelName = model?.name ?? doc.Title;
                // The export goes to the temp folder under the model name, or under the document
                // title when no model is linked.
                string xmlFilePath = Path.Combine(Path.GetTempPath(), modelName + ".xml");
                List<Category> categories = util.CollectCategoryInfo().Where(c => settings.CategoriesList.Contains(c.Name)).ToList();
                // The current view is passed only when ExportCateViewType is 1, and -1 exports
                // without a view. A negative result means no objects were exported, so nothing is
                // uploaded.
                if (util.OutPutXmlFile(xmlFilePath, settings.ExportCateViewType == 1 ? settings.CurrentViewId : -1, categories, null, null, ExportMethodType.No_Chunks, settings.DesignOptionMode) < 0)
                {
                    message = "The export of " + doc.Title + " holds no objects with its settings, so it was not uploaded.";
                    return Result.Failed;
                }
                var formParams = new List<ModelFormParam>
                {
                    new ModelFormParam { Type = ModelFormType.name, Value = modelName },
                    new ModelFormParam { Type = ModelFormType.description, Value = "Quick sync of " + Path.GetFileName(rvtPath) },
                    new ModelFormParam { Type = ModelFormType.file, Value = xmlFilePath }
                };
                CreateModelResponse response = model == null ? client.CreateModel_S3(new ProjectToken { Token = key, ProjectId = project.id }, formParams)
                    : client.UpdateModel_S3(new ModelToken { Token = key, ProjectId = project.id, ModelId = model.id }, formParams);
                // Once the upload call returns, the temp file is deleted whatever the reply says.
                File.Delete(xmlFilePath);
                if (!string.IsNullOrWhiteSpace(response.ErrorMessage))
                {
                    message = response.ErrorMessage;
                    return Result.Failed;
                }
                // Only a newly created model is written back into the document. The settings
                // change inside a transaction, and linkNewModel makes the close save the file.
                if (model == null)
                {
                    settings.ProjectInfo = project;
                    settings.Model = new ModelInfo(response);
                    settings.ToUpdateModel = true;
                    using (var transaction = new Transaction(doc, "DocSettings Refresh"))
                    {
                        transaction.Start();
                        EntityDocSettingsUtils.Update(doc, settings);
                        transaction.Commit();
                    }
                    linkNewModel = true;
                }
                return Result.Succeeded;
            }
            finally
            {
                doc.Close(linkNewModel);
            }
        }
    }
}
