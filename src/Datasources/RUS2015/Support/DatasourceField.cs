/*
 * Describes one output column: its identifier, its display label and its value type.
 */
namespace BravaLor.Datasources.RUS2015.Support {
    public class DatasourceField {
        public string Identifier { get; set; }
        public string FieldLabel { get; set; }
        public DatasourceFieldType FieldType { get; set; }
    }
}
