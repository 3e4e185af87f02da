using System.Collections.ObjectModel;

namespace BraveTor.Commons
{
    /// <summary>
    /// One node of the site / building / floor / area tree views. Data holds the data object of
    /// the level, No its id, AreaLevel one of the AreaLevel values.
    /// </summary>
    public class TreeNode<T> : NotifyPropertyChanged
    {
        private string _Name;
        public string Name
        {
            get => _Name;
            set { _Name = value; OnPropertyChanged(); }
        }

        private T _Data;
        public T Data
        {
            get => _Data;
            set { _Data = value; OnPropertyChanged(); }
        }

        public int No { get; set; }
        public int AreaLevel { get; set; }

        private bool _IsChecked;
        public bool IsChecked
        {
            get => _IsChecked;
            set { _IsChecked = value; OnPropertyChanged(); }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;
            set { _IsSelected = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Local map image chosen for this node: the folder and the file name.
        /// </summary>
        public string LocalImgPath { get; set; }
        public string LocalImgFile { get; set; }

        public TreeNode<T> Parent { get; private set; }
        public ObservableCollection<TreeNode<T>> Children { get; } = new ObservableCollection<TreeNode<T>>();

        public TreeNode(string name, T data, int no, int level)
        {
            _Name = name;
            _Data = data;
            No = no;
            AreaLevel = level;
        }

        public TreeNode(string name, T data, int no, bool isChecked)
        {
            _Name = name;
            _Data = data;
            No = no;
            _IsChecked = isChecked;
        }

        public void AddChild(TreeNode<T> child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public void RemoveChild(TreeNode<T> child)
        {
            if (Children.Remove(child))
            {
                child.Parent = null;
            }
        }
    }
}
