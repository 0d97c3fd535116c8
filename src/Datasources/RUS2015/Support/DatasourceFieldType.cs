/*
 * The value kinds a column can hold; the JSON sends them as integers, as the tests' casts show.
 */
namespace BravaLor.Datasources.RUS2015.Support {
    public enum DatasourceFieldType {
        String,
        Unicode,
        Telephone,
        UniformResourceLocator
    }
}
