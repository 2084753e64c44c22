/*
 * Declares an internal contract with one parameterless ReplacePlaceholder method.
 */
using altaTec.Data.MySql;

namespace altaTec.Data
{
    interface eIDataAdapter
    {
        void ReplacePlaceholder();
    }
}
