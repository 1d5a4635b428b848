/*
 * RequestReview is a static method whose body does nothing.
 */
namespace PeldeLix.Module.Rating
{
    public class NativeReviewRequest
    {
        public static void RequestReview()
        {
        }
    }
}
