using System.Runtime.CompilerServices;

// The tests reach the operation queue, which only the service uses inside the library.
[assembly: InternalsVisibleTo("Pritatro.Common.Communication.Tests")]
