using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// IAssetTypeRegistry handles asset type registrations.
	/// </summary>
	public interface IAssetTypeRegistry : IPublicInterface
		{
		/// <summary>Register an Asset type in the database and get back an identifier.</summary>
		/// <returns>uint assetTypeId</returns>
		/// <param name="assetTypeName">A string (read-only) value based on the Braveren class naming scheme.
		/// The asset type strings are expected to have this format: veryshortname.typename
		/// For example: Pdii.Scene</param>
		/// <param name="option"></param>
		/// <design id="multi_asset_type_registry_2125"/>
		uint RegisterAssetType(string assetTypeName, AssetTypeOption option);

		/// <summary>Register an Asset type in the database and get back an identifier.</summary>
		/// <returns>uint assetTypeId</returns>
		/// <param name="assetTypeName">A string (read-only) value based on the Braveren class naming scheme.
		/// The asset type strings are expected to have this format: veryshortname.typename
		/// For example: Pdii.Scene</param>
		/// <param name="option"></param>
		/// <param name="matchFileName">Function delegate that can match file names to type</param>
		/// <design id="multi_asset_type_registry_2125"/>
		uint RegisterAssetType(string assetTypeName, 
							   AssetTypeOption option,
							   Predicate<string> matchFileName);

		/// <summary>
		/// Gets the numerical id for the named asset type
		/// </summary>
		/// <param name="assetTypeName"></param>
		/// <returns>uint typeId</returns>
		/// <design id="asset_type_registry_on_filemaker_198-146"/>
		uint GetTypeIdByName(string assetTypeName);

		/// <summary>Gets the name of the asset type with the given id.</summary>
		/// <returns>A string value based on the Braveren class naming scheme.</returns>
		/// <param name="typeId">Unique identifier representing the asset type. This value must not 
		/// be equal to the invalid type ID.</param>
		/// <design id="multi_asset_type_registry_2127"/>
		string GetTypeNameById(uint typeId);

		/// <summary>Use to set an Asset type label used for display to talent.</summary>
		/// <param name="typeId">The Asset type for which you want to set the label.</param>
		/// <param name="label">The string which should be saved as this type's display label.</param>
		/// <design id="typeRegistryRaiseException"/>
		/// If method cannot set label properly it should raise an error.
		void SetTypeLabel(uint typeId, string label);

		/// <summary> Get the Asset type label. </summary>
		/// <param name="typeId">The Asset type for which you want the display label.</param>
		/// <returns>The display label or an empty string if the type has not been defined or labeled.</returns>
		/// <design id="typeRegistryRaiseException"/>
		/// If method cannot get label properly it should raise an error.
		string GetTypeLabelById(uint typeId);

		/// <summary>Test for type in IFileAsset base.</summary>
		/// <param name="typeId"></param>
		/// <returns>bool isIFileAsset</returns>
		/// <design id="1246"/>
		bool IsFileAsset(uint typeId);

		/// <summary>Test for type in IFxAsset base.</summary>
		/// <param name="typeId"></param>
		/// <returns>bool isIFxAsset</returns>
		/// <design id="1247"/>
		bool IsFxAsset(uint typeId);

		/// <summary>Test for type in IProjectAsset base.</summary>
		/// <param name="typeId"></param>
		/// <returns>bool isIProjectAsset</returns>
		/// <design id="1245"/>
		bool IsProjectAsset ( uint typeId );
			 
		/// <summary>
		/// Get the value of the asset type options flag set.
		/// </summary>
		/// <param name="typeId">The Asset type for which you want the options.</param>
		/// <returns>The type's value</returns>
		AssetTypeOption GetAssetTypeOptions(uint typeId);

		/// <summary>
		/// Get list of all asset type IDs
		/// </summary>
		/// <value>list of all asset type IDs</value>
		IEnumerable<uint> AllAssetTypeIds {get;}

		/// <summary>
		/// Get list of all file asset type IDs
		/// </summary>
		/// <value>list of all file asset type IDs</value>
		IEnumerable<uint> FileAssetTypeIds {get;}

		/// <summary>
		/// Get list of all fx asset type IDs
		/// </summary>
		/// <value>list of all fx asset type IDs</value>
		IEnumerable<uint> FxAssetTypeIds {get;}

		/// <summary>
		/// Get list of all project asset type IDs
		/// </summary>
		/// <value>list of all project asset type IDs</value>
		IEnumerable<uint> ProjectAssetTypeIds {get;}

		/// <summary>
		/// Determines if specified asset type identifies as a document asset.
		/// </summary>
		/// <param name="typeId"></param>
		/// <returns>'true' if the asset type is document asset, otherwise 'false'</returns>
		/// <design id="1251"/>
		bool IsDocumentAsset(uint typeId);

		/// <summary>
		/// Get list of all document asset type IDs
		/// </summary>
		/// <value>list of all document asset type IDs</value>
		IEnumerable<uint> DocumentAssetTypeIds {get;}
		
		/// <summary>
		/// Retrieves a type ID for a registered match function.
		/// </summary>
		/// <param name="fileName">Name of the file to attempt to locate a match function</param>
		/// <returns>If there are no errors and a match is found, the type ID, otherwise the invalid ID</returns>
		uint MatchFileName(string fileName);
		}
	}
