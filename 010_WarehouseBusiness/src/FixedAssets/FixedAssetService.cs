using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.FixedAssets
{
    /// <summary>
    /// Creates and maintains fixed assets.
    /// </summary>
    /// <remarks>
    /// Registering an asset does not post anything by itself.
    /// </remarks>
    public class FixedAssetService
    {
        /// <summary>Checks an asset for the details depreciation depends on.</summary>
        /// <param name="asset">The asset to check.</param>
        /// <returns>The problem, or null when it is sound.</returns>
        public string Validate(FixedAsset asset)
        {
            // Checks run in order and the first failure is returned, so the user sees one problem
            // at a time.
            if (asset == null)
                return Translator.GetString("No asset was supplied.");

            if (string.IsNullOrWhiteSpace(asset.Code))
                return Translator.GetString("The asset needs a code.");

            if (string.IsNullOrWhiteSpace(asset.Name))
                return Translator.GetString("The asset needs a name.");

            if (asset.AcquisitionCost <= 0)
                return Translator.GetString("The acquisition cost must be greater than zero.");

            if (asset.SalvageValue < 0)
                return Translator.GetString("The salvage value cannot be negative.");

            // Together with the positive cost, this keeps the depreciable amount above zero before
            // rounding.
            if (asset.SalvageValue >= asset.AcquisitionCost)
                return Translator.GetString("The salvage value must be below the acquisition cost.");

            if (asset.UsefulLifeMonths <= 0)
                return Translator.GetString("The useful life must be at least one month.");

            // The factor is checked only for declining balance. Straight line never reads it.
            if (asset.Method == DepreciationMethod.DecliningBalance && asset.DecliningFactor <= 0)
                return Translator.GetString("The declining balance factor must be greater than zero.");

            if (asset.InServiceDate.HasValue && asset.InServiceDate.Value < asset.AcquisitionDate)
                return Translator.GetString("An asset cannot enter service before it was acquired.");

            // Only an in-service asset must have the date. Any other status may leave it empty,
            // and then no schedule is built.
            if (asset.Status == FixedAssetStatus.InService && !asset.InServiceDate.HasValue)
                return Translator.GetString("An asset in service needs an in-service date.");

            if (asset.Status == FixedAssetStatus.Disposed && !asset.DisposalDate.HasValue)
                return Translator.GetString("A disposed asset needs a disposal date.");

            // Disposal on the in-service day itself is allowed.
            if (asset.DisposalDate.HasValue && asset.InServiceDate.HasValue
                && asset.DisposalDate.Value < asset.InServiceDate.Value)
                return Translator.GetString("An asset cannot be disposed of before it entered service.");

            return null;
        }

        /// <summary>Saves an asset, inserting a new one or updating an existing.</summary>
        /// <param name="asset">The asset to save.</param>
        /// <param name="userId">The staff member saving it.</param>
        /// <returns>The problem, or null when the asset was saved.</returns>
        public string Save(FixedAsset asset, long userId)
        {
            string error = Validate(asset);
            if (error != null)
                return error;

            DataProvider dataAccess = BusinessDomain.DataAccessProvider;

            using (DbTransaction dbTransaction = new DbTransaction(dataAccess))
            {
                dataAccess.SaveFixedAsset(asset, userId);
                dbTransaction.Complete();
            }

            return null;
        }

        /// <summary>Deletes an asset.</summary>
        /// <param name="id">The asset to delete.</param>
        /// <returns>The problem, or null when it was deleted.</returns>
        public string Delete(long id)
        {
            DataProvider dataAccess = BusinessDomain.DataAccessProvider;

            // Any recorded depreciation blocks deletion, and the message points the user to
            // disposal instead.
            if (dataAccess.GetDepreciationCount(id) > 0)
                return Translator.GetString("This asset has depreciation recorded against it and cannot be deleted. Dispose of it instead.");

            // Unlike Save, this runs without a DbTransaction.
            dataAccess.DeleteFixedAsset(id);
            return null;
        }

        /// <summary>Every asset.</summary>
        public List<FixedAsset> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetAllFixedAssets();
        }

        /// <summary>One asset by identifier.</summary>
        public FixedAsset GetById(long id)
        {
            return BusinessDomain.DataAccessProvider.GetFixedAssetById(id);
        }
    }
}
