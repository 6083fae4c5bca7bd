// Request-time halves the first commit lacks, in handlers and filters: placeholders.
namespace ApeModules
{
}

