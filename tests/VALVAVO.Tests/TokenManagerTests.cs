/*
 * Checks the token lifecycle: a freshly generated token validates, while empty, unknown, revoked
 * and already-expired tokens return null. Parallel runs are switched off for the whole assembly
 * because the tests share the global device, culture, current directory and token lifetime.
 */
using VALVAVO.Solvano;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALVAVO.Tests
{
    public class TokenManagerTests
    {
        [Fact]
        public void OnlyAGeneratedTokenStillInForceValidates()
        {
            string token = TokenManager.GenerateToken("admin");
            Assert.NotNull(TokenManager.ValidateToken(token));
            Assert.Null(TokenManager.ValidateToken(""));
            Assert.Null(TokenManager.ValidateToken("unknown"));

            TokenManager.RevokeToken(token);
            Assert.Null(TokenManager.ValidateToken(token));

            // A negative lifetime makes a new token expire the moment it is issued.
            Globals.SetTokenExpiration(-1);
            try
            {
                Assert.Null(TokenManager.ValidateToken(TokenManager.GenerateToken("admin")));
            }
            finally
            {
                // Restores a 15 lifetime so later tests get tokens that are still in force.
                Globals.SetTokenExpiration(15);
            }
        }
    }
}
