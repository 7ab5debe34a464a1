// Stands in for Plugin.StoreReview: the app only imports its namespace and calls none of its members.
namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
    }
}
