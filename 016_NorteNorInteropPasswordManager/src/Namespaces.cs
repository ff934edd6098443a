// Namespaces that the files' using lines name and that hold none of the types they use here.
namespace NorteNor.Trace
{
}

namespace NorteNor.Interop.PasswordManager.Abstractions.Data
{
}

namespace NorteNor.Interop.PasswordManager.Abstractions.Services.CredentialsManagement
{
}
