/*
 * Backs a product catalog screen: it lists the local product categories, shows the products of the
 * selected category as DTOs, and shows the attributes of the selected product read from the JSON
 * stored with it in the database. The constructor loads categories and products, selects the first
 * product and fills its attributes, which is why each bound collection is created before anything
 * writes to it. The update command fetches the category's nomenclature through the model's Ismp
 * connector, replaces or extends the stored products, reloads the list and then asks KMT about
 * each product in turn to update its stored attributes. Each method catches and logs its own
 * failures, and only the update command also shows an error message to the user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using log4net;
using Newtonsoft.Json;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using ProductCategory = BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.ProductCategory;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    // Логика отображения номенклатуры и обновление её из ГИС МТ
    class ProductCatalogViewModel : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the Ismp connector used both for the nomenclature download and for the
        /// per-product KMT requests.
        /// </summary>
        private readonly CommonModel _model;
        /// <summary>
        /// Holds the list fetched by the latest update run; it is reassigned on every run and read
        /// only inside OnUpdateNomenclature.
        /// </summary>
        private List<CrptNomenclatureBase> _crptNomenclatures;
        private readonly ILog _log;
        /// <summary>
        /// Raised only through OnPropertyChanged; the dependency properties below notify their
        /// bindings through WPF's own property system instead.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        // Выбранная категория номенклатуры
        public static readonly DependencyProperty SelectedNomenclatureCategoryProperty =
            DependencyProperty.Register("SelectedNomenclatureCategory", typeof(ProductCategory), typeof(ProductCatalogViewModel));
        
        // Категории номенклатуры
        public static readonly DependencyProperty NomenclatureCategoriesProperty =
            DependencyProperty.Register("NomenclatureCategories", typeof(ObservableCollection<ProductCategory>), typeof(ProductCatalogViewModel));
        
        // Список товаров (содержимое товарного справочника)
        public static readonly DependencyProperty NomenclatureProductsProperty =
            DependencyProperty.Register("NomenclatureProducts", typeof(ObservableCollection<ProductDto>), typeof(ProductCatalogViewModel));

        // Список атрибутов товара
        public static readonly DependencyProperty SelectedProductAttrsProperty =
            DependencyProperty.Register("SelectedProductAttrs", typeof(ObservableCollection<ProductProperty>), typeof(ProductCatalogViewModel));

        // Выбранный товар
        public static readonly DependencyProperty SelectedNomenclatureProductProperty =
            DependencyProperty.Register("SelectedNomenclatureProduct", typeof(ProductDto), typeof(ProductCatalogViewModel));
      
        // Команда обновления всей номенклатуры
        public DelegateCommand UpdateNomenclatureCommand { get; set; }
        
        // Команда обновления атрибутов товара
        public DelegateCommand ChangeProductCommand { get; set; }

        // Команда получения атрибутов товара из ИСМП
        public DelegateCommand GetProductInfoFromKmtCommand { get; set; }
    
        /// <summary>
        /// productCategory is a category id; it is used both to look up
        /// SelectedNomenclatureCategory and to load that category's products, so the two stay
        /// consistent at start.
        /// </summary>
        public ProductCatalogViewModel(CommonModel model, int productCategory)
        {
            _model = model;
            _log = LogManager.GetLogger(GetType());
            
            // The status message returned by GetProductCategories is discarded, so a load failure
            // shows up only as an empty or partial category list.
            NomenclatureCategories = new ObservableCollection<ProductCategory>();
            foreach (var category in OrdersService.GetProductCategories(out _))
                NomenclatureCategories.Add(category);
            
            // Отображаемые данные номенклатуры - в виде Dto объекта для работы с выбранными данными.
            NomenclatureProducts = new ObservableCollection<ProductDto>();
            
            // Получаем выбранную группу
            SelectedNomenclatureCategory = ProductsService.GetCategoryById(productCategory);
            
            // Получаем продукты по группе
            LoadProductsByCategoryId(productCategory);
            
            UpdateNomenclatureCommand = new DelegateCommand(OnUpdateNomenclature);
            ChangeProductCommand = new DelegateCommand(OnChangeProduct);
            // GetProductInfoFromKmtCommand and ChangeProductCommand end up in the same method, so
            // both simply reload the selected product's attributes from the database.
            GetProductInfoFromKmtCommand = new DelegateCommand(OnGetProductInfoFromKmt);
            
            // Выбираем первый элемент
            SelectedNomenclatureProduct = NomenclatureProducts.ElementAtOrDefault(0);
            
            // Создаём коллекцию атрибутов выбранного товара
            SelectedProductAttrs = new ObservableCollection<ProductProperty>();
            
            // Загружаем атрибуты выбранного товара
            OnGetProductInfoFromKmt();
        }

        // Выбранная категория номенклатуры
        public ProductCategory SelectedNomenclatureCategory
        {
            // The dependency properties are registered without metadata, so every one of these
            // wrappers returns null until the constructor assigns it.
            get => (ProductCategory)GetValue(SelectedNomenclatureCategoryProperty);
            set => SetValue(SelectedNomenclatureCategoryProperty, value);
        }

        // Категории номенклатуры
        public ObservableCollection<ProductCategory> NomenclatureCategories
        {
            get => (ObservableCollection<ProductCategory>)GetValue(NomenclatureCategoriesProperty);
            set => SetValue(NomenclatureCategoriesProperty, value);
        }
        
        // Номенклатура
        public ObservableCollection<ProductDto> NomenclatureProducts
        {
            get => (ObservableCollection<ProductDto>)GetValue(NomenclatureProductsProperty);
            set => SetValue(NomenclatureProductsProperty, value);
        }
        
        // Атрибуты выбранного товара
        public ObservableCollection<ProductProperty> SelectedProductAttrs
        {
            get => (ObservableCollection<ProductProperty>) GetValue(SelectedProductAttrsProperty);
            set => SetValue(SelectedProductAttrsProperty, value);
        }
        
        // Выбранный товар
        public ProductDto SelectedNomenclatureProduct
        {
            get => (ProductDto) GetValue(SelectedNomenclatureProductProperty);
            set => SetValue(SelectedNomenclatureProductProperty, value);
        }
        
        // Получить продукты по группе
        private void LoadProductsByCategoryId(int categoryId)
        {
            // The list is cleared before the query, so on failure it stays empty, or holds only
            // the products added before the exception.
            NomenclatureProducts.Clear();
            try
            {
                var resultCollection = ProductsService.GetProductsDtoByCategory(categoryId);
                foreach (var product in resultCollection)
                {
                    NomenclatureProducts.Add(product);
                }
            }
            catch(Exception ex)
            {
                // The exception is logged and swallowed; callers such as OnUpdateNomenclature go
                // on as if the load had succeeded.
                _log.Error("<<<Ошибка загрузки номенклатуры по CategoryId", ex);
            }
        }
        
        // Метод обновления номенклатуры, в зависимости от выбранной категории
        private void OnUpdateNomenclature()
        {
            try
            {
                string msg;
                // Each known category id maps to one CrptProductCategory; an id not listed here
                // falls through the switch, so nothing is fetched and no message appears. A null
                // selected category throws here and ends up in the catch below.
                switch (SelectedNomenclatureCategory.Id)
                {
                    case 1:
                        // Fetch first, clear, then save, so a failed fetch throws before the local
                        // products are removed. The shoes branch is the only one that does not
                        // pull attributes from KMT afterwards.
                        _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(CrptProductCategory.Shoes).ToList();
                        ProductsService.ClearProducts(CrptProductCategory.Shoes, out msg);
                        ProductsService.SaveProducts(_crptNomenclatures, CrptProductCategory.Shoes, out msg);
                        // Reloading from the database, not from the fetched list, makes
                        // NomenclatureProducts show exactly what was saved, and it is this list
                        // that UpdateNomenclatureFromKmt walks next.
                        LoadProductsByCategoryId(SelectedNomenclatureCategory.Id);
                        // The confirmation is shown only after every call above has returned.
                        Utils.ShowInfoMessage("Товарный справочник обновлен", "Информация");
                        break;
                    case 5:
                        _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(CrptProductCategory.Water).ToList();
                        ProductsService.ClearProducts(CrptProductCategory.Water, out msg);
                        ProductsService.SaveProducts(_crptNomenclatures, CrptProductCategory.Water, out msg);
                        LoadProductsByCategoryId(SelectedNomenclatureCategory.Id);
                        // Must follow the reload, since the KMT pass iterates
                        // NomenclatureProducts; the confirmation below waits until the whole pass,
                        // pauses included, has finished.
                        UpdateNomenclatureFromKmt();
                        Utils.ShowInfoMessage("Товарный справочник обновлен", "Информация");
                        break;
                    case 3:
                        _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(CrptProductCategory.Tires).ToList();
                        ProductsService.ClearProducts(CrptProductCategory.Tires, out msg);
                        ProductsService.SaveProducts(_crptNomenclatures, CrptProductCategory.Tires, out msg);
                        LoadProductsByCategoryId(SelectedNomenclatureCategory.Id);
                        UpdateNomenclatureFromKmt();
                        Utils.ShowInfoMessage("Товарный справочник обновлен", "Информация");
                        break;
                    case 4:
                        // Milk does not clear the stored products; fetched entries whose GTIN is
                        // already stored are dropped, so only new GTINs are saved. Example: stored
                        // A and B, fetched A, B and C, so only C is saved while A and B keep their
                        // existing records.
                        _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(CrptProductCategory.Milk).ToList();
                        // Uses the literal id 4, which matches SelectedNomenclatureCategory.Id in
                        // this branch.
                        foreach (var product in ProductsService.GetProductsByCategory(4))
                        {
                            _crptNomenclatures.RemoveAll(n => n.Gtin == product.Gtin);
                        }
                        ProductsService.SaveProducts(_crptNomenclatures, CrptProductCategory.Milk, out msg);
                        LoadProductsByCategoryId(SelectedNomenclatureCategory.Id);
                        UpdateNomenclatureFromKmt();
                        Utils.ShowInfoMessage("Товарный справочник обновлен", "Информация");
                        break;
                    case 6:
                        _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(CrptProductCategory.Perfum).ToList();
                        ProductsService.ClearProducts(CrptProductCategory.Perfum, out msg);
                        ProductsService.SaveProducts(_crptNomenclatures, CrptProductCategory.Perfum, out msg);
                        LoadProductsByCategoryId(SelectedNomenclatureCategory.Id);
                        UpdateNomenclatureFromKmt();
                        Utils.ShowInfoMessage("Товарный справочник обновлен", "Информация");
                        break;
                    case 2:
                        _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(CrptProductCategory.Clothes).ToList();
                        ProductsService.ClearProducts(CrptProductCategory.Clothes, out msg);
                        ProductsService.SaveProducts(_crptNomenclatures, CrptProductCategory.Clothes, out msg);
                        LoadProductsByCategoryId(SelectedNomenclatureCategory.Id);
                        UpdateNomenclatureFromKmt();
                        Utils.ShowInfoMessage("Товарный справочник обновлен", "Информация");
                        break;
                    case 7:
                        _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(CrptProductCategory.Beer).ToList();
                        ProductsService.ClearProducts(CrptProductCategory.Beer, out msg);
                        ProductsService.SaveProducts(_crptNomenclatures, CrptProductCategory.Beer, out msg);
                        LoadProductsByCategoryId(SelectedNomenclatureCategory.Id);
                        UpdateNomenclatureFromKmt();
                        Utils.ShowInfoMessage("Товарный справочник обновлен", "Информация");
                        break;
                    case 8:
                        _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(CrptProductCategory.Wheelchairs).ToList();
                        ProductsService.ClearProducts(CrptProductCategory.Wheelchairs, out msg);
                        ProductsService.SaveProducts(_crptNomenclatures, CrptProductCategory.Wheelchairs, out msg);
                        LoadProductsByCategoryId(SelectedNomenclatureCategory.Id);
                        UpdateNomenclatureFromKmt();
                        Utils.ShowInfoMessage("Товарный справочник обновлен", "Информация");
                        break;
                    case 9:
                        _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(CrptProductCategory.Bio).ToList();
                        ProductsService.ClearProducts(CrptProductCategory.Bio, out msg);
                        ProductsService.SaveProducts(_crptNomenclatures, CrptProductCategory.Bio, out msg);
                        LoadProductsByCategoryId(SelectedNomenclatureCategory.Id);
                        UpdateNomenclatureFromKmt();
                        Utils.ShowInfoMessage("Товарный справочник обновлен", "Информация");
                        break;
                    case 10:
                        _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(CrptProductCategory.Antiseptic).ToList();
                        ProductsService.ClearProducts(CrptProductCategory.Antiseptic, out msg);
                        ProductsService.SaveProducts(_crptNomenclatures, CrptProductCategory.Antiseptic, out msg);
                        LoadProductsByCategoryId(SelectedNomenclatureCategory.Id);
                        UpdateNomenclatureFromKmt();
                        Utils.ShowInfoMessage("Товарный справочник обновлен", "Информация");
                        break;
                }

            }
            catch (Exception ex)
            {
                // Covers failures in fetching, clearing, saving or reloading; failures inside
                // UpdateNomenclatureFromKmt are caught there and never reach this handler.
                Utils.ShowErrorMessage("Ошибка обновления товарного справочника", "Ошибка");
                _log.Error("<<<Ошибка обновления номенклатуры из ГИС МТ", ex);
            }
        }

        // Получение информации о выбранном товаре
        private void OnGetProductInfoFromKmt()
        {
            try
            {
                // Cleared first, so the attribute grid ends up empty when no product is selected
                // or when any step below throws.
                SelectedProductAttrs.Clear();
                // Works only from the database: no network request is made here, only the JSON
                // saved in ProductKmtResult is parsed.
                if (SelectedNomenclatureProduct != null)
                {
                    // Получаем запись 
                    var dbProduct = ProductsService.GetProductByGtin(SelectedNomenclatureProduct.Gtin, out var msg);
                    
                    // Десериализуем сохранённый результат КМТ (хранится в виде Json)
                    var kmtResultResponse = JsonConvert.DeserializeObject<ProductResult>(dbProduct.ProductKmtResult);
                    
                    // Добавляем атрибуты в таблицу
                    foreach (var attr in kmtResultResponse.GoodAttrs.ToList())
                    {
                        // Any failure above, such as no database record for the GTIN or JSON that
                        // does not parse into ProductResult with GoodAttrs, leaves the grid empty
                        // and is only logged.
                        SelectedProductAttrs.Add(attr);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка  получения информации о товаре из КМТ", ex);
            }
            
        }

        // Обновить атрибуты товара по полученному результату из КМТ
        private void UpdateNomenclatureFromKmt()
        {
            try
            {
                // Задержка в 5 минут после каждого 10 обновления
                var i = 1;
                // Every product in the freshly reloaded list gets one KMT request, in list order.
                foreach (var product in NomenclatureProducts)
                {
                    // i counts successful updates from 1, and a failed request does not advance
                    // it. The 5-minute pause (300000 ms) comes before the request that follows the
                    // ninth success; i then restarts from 0, so the next pause follows ten more
                    // successes and failed requests do not repeat it.
                    if (i == 10)
                    {
                        // Blocks the calling thread for the whole pause. Example with every
                        // request succeeding: pauses come before the 10th, 20th and 30th product,
                        // so the first burst is nine requests and each later burst is ten.
                        System.Threading.Thread.Sleep(300000);
                        i = 0;
                    }
                    try
                    {
                        // When result is false the response is ignored without logging, and i is
                        // not advanced.
                        var response = _model.Ismp.GetProductFromKmt(product.Gtin, out var result);
                        if (result)
                        {
                            // Only the first element of Result is stored; an empty Result throws
                            // at that step, the inner catch logs it and i stays as it was.
                            var kmtJsonResponse = JsonConvert.DeserializeObject<ProductKmtResponse>(response);
                            // Empties the selected product's attribute grid after each successful
                            // response; this method never refills it.
                            SelectedProductAttrs.Clear();
        
                            // Обновляем запись в БД
                            ProductsService.UpdateProductByKmtAttrs(product.Gtin, kmtJsonResponse.Result[0]);
                            i++;
                        }
                    }
                    catch
                    {
                        // Logs without the exception details and moves on to the next product, so
                        // one bad GTIN does not stop the pass.
                        _log.Error("Ошибка обновлени атрибутов");
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the per-product try, such as the collection
                // changing during enumeration.
                _log.Error("<<<Ошибка  получения информации о товаре из КМТ", ex);
            }
        }
        
        /// <summary>
        /// Raises PropertyChanged for whatever name is passed in, with no check that a property of
        /// that name exists.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Bound through ChangeProductCommand, so selecting another product reloads its attributes
        /// from the stored KMT JSON.
        /// </summary>
        public void OnChangeProduct()
        {
            OnGetProductInfoFromKmt();
        }
    }
}
