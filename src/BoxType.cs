public enum BoxType { None, Small, Medium, Large }
