/*
 * Reads the app identifier, version and product name from Unity's Application once and caches them
 * in static fields. An empty cached value is read again on the next access.
 */
using UnityEngine;

public static class BundleInfoBindings {

	private static string _bundleIdentifier;
	private static string _bundleVersion;
	private static string _bundleDisplayName;

	private static string GetBundleIdentifier() {
		return Application.identifier;
	}

	private static string GetVersionInfo() {
		return Application.version;
	}

	private static string GetDisplayNameInfo() {
		return Application.productName;
	}

	public static string bundleIdentifier {
		get {
			if(string.IsNullOrEmpty(_bundleIdentifier)) _bundleIdentifier = GetBundleIdentifier();
			return _bundleIdentifier;
		}
	}

	public static string bundleVersion {
		get {
			if(string.IsNullOrEmpty(_bundleVersion)) _bundleVersion = GetVersionInfo();
			return _bundleVersion;
		}
	}

	public static string bundleDisplayName {
		get {
			if(string.IsNullOrEmpty(_bundleDisplayName)) _bundleDisplayName = GetDisplayNameInfo();
			return _bundleDisplayName;
		}
	}

	public static string bundleProductName {
		// Joins name and version with a space; for example, name Zoo and version 1.4 give "Zoo
		// 1.4".
		get { return bundleDisplayName + " " + bundleVersion; }
	}
}
