// Stand-in for Firebase Analytics: records nothing.
namespace Firebase.Analytics {
	public static class FirebaseAnalytics {
		public static void SetAnalyticsCollectionEnabled(bool enabled) { }
	}
}
