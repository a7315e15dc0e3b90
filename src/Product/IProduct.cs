/*
 * Describes a deployable product: its names, configuration and deployment model. It also filters
 * existing installations down to those matching the product, and reads the server identity back
 * from an installation model.
 */
using deploylib.InstallSequence.Models;
using deploylib.Model;
using System.Collections.Generic;

namespace deploylib.Product
{
    public interface IProduct
    {
        string FullProductName { get; }
        string EditionName { get; }

        IProductConfiguration Configuration { get; }

        IProductDeploymentModel DeploymentModel { get; }
        IEnumerable<InstallationModel> FilterMatchingInstallations(IEnumerable<InstallationModel> existingInstallations);

        /// <summary>
        /// After installation, get the server identity from the installation model
        /// </summary>
        string GetServerIdentityFromInstallation(InstallationModel installationModel);
    }
}
