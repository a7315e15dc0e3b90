using deploylib.InstallSequence.Models;
using deploylib.Model;

namespace deploylib.Product
{
    /// <summary>
    /// Interface for connecting deployment models to product specific resources
    /// </summary>
    public interface IProductDeploymentModel
    {
        /// <summary>
        /// Create an empty deployment model that pertains to this product specifically
        /// </summary>
        DeploymentModel CreateEmptyDeploymentModel();

        string GetUrl(DeploymentModel deploymentModel);

        /// <summary>
        /// Copies values from an existing installation into the deployment model.
        /// </summary>
        void CopyInstallModelToDeploymentModel(InstallationModel installationModel, DeploymentModel deploymentModel);
        /// <summary>
        /// Fills in product-specific values on a deployment model.
        /// </summary>
        void UpdateProductSpecificModelValues(DeploymentModel deploymentModel);
    }
}
