/*
 * Describes an order's id, status, per-gtin buffers and creation time, and can build that summary
 * locally from any of ten order DTO types. Each CreateOrderSummaryInfo overload does the same
 * work: it stamps the given id, the status "CREATED" and the current local time, then creates one
 * BufferInfo per product in list order. Each buffer copies the product's gtin and quantity and
 * marks the counts it cannot know as -1. The overloads differ only in the DTO type and in whether
 * its list property is named products or Products.
 */
using Newtonsoft.Json;
using System;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders;

  public class OrderSummaryInfo
  {
    [JsonProperty("orderId")]
    public string OrderId { get; set; }

    [JsonProperty("orderStatus")]
    public string OrderStatus { get; set; }

    [JsonProperty("buffers")]
    public BufferInfo[] Buffers { get; set; }

    /// <summary>
    /// When read from JSON this comes from the server. The factory methods instead store
    /// DateTime.Now.Ticks, the count of 100-nanosecond intervals since 0001-01-01 in local time,
    /// which is not the millisecond epoch scale that BufferInfo.ExpiredDate uses.
    /// </summary>
    [JsonProperty("createdTimestamp")]
    public long CreatedTimestamp { get; set; }


    /// <summary>
    /// Example: two products with quantities 100 and 50 give a Buffers array of length 2, with
    /// TotalCodes 100 and 50 and AvailableCodes and TotalPassed both -1. A null orderDto or a null
    /// products list throws NullReferenceException. An empty list gives an empty array.
    /// </summary>
    public static OrderSummaryInfo CreateOrderSummaryInfo(OrderDtoShoes orderDto, string orderId)
    {
      var res = new OrderSummaryInfo();
      res.OrderId = orderId;
      res.OrderStatus = "CREATED";
      res.CreatedTimestamp = DateTime.Now.Ticks;

      // The array is sized from Count so the index walk below fills every slot exactly once.
      // Duplicate gtins stay as separate entries and are not merged.
      res.Buffers = new BufferInfo[orderDto.products.Count];

      var index = 0;

      foreach (var curProduct in orderDto.products )
      {
        // -1 stands for counts the summary does not know yet. BufferStatus, LeftInBuffer and
        // ExpiredDate keep their defaults, so ExpiredDateString would show the epoch in local
        // time.
        res.Buffers[index] = new BufferInfo { Gtin = curProduct.gtin, AvailableCodes = -1, TotalCodes = curProduct.quantity, TotalPassed = -1 };
        index++;
      }

      return res;
    }

    /// <summary>
    /// Milk variant: same mapping as the shoes overload, but it reads the capitalised Products
    /// property.
    /// </summary>
    public static OrderSummaryInfo CreateOrderSummaryInfo(OrderDtoMilk orderDto, string orderId)
    {
      var res = new OrderSummaryInfo();
      res.OrderId = orderId;
      res.OrderStatus = "CREATED";
      res.CreatedTimestamp = DateTime.Now.Ticks;

      // Count and iteration both use the same list, so the index stays within bounds unless the
      // list changes while the loop runs, which would make the foreach throw.
      res.Buffers = new BufferInfo[orderDto.Products.Count];

      var index = 0;

      foreach (var curProduct in orderDto.Products)
      {
        res.Buffers[index] = new BufferInfo { Gtin = curProduct.gtin, AvailableCodes = -1, TotalCodes = curProduct.quantity, TotalPassed = -1 };
        index++;
      }

      return res;
    }

    /// <summary>
    /// Tires variant. Each element of Products has to expose gtin and quantity for the buffer
    /// mapping to compile.
    /// </summary>
    public static OrderSummaryInfo CreateOrderSummaryInfo(OrderDtoTires orderDto, string orderId)
    {
      var res = new OrderSummaryInfo();
      res.OrderId = orderId;
      res.OrderStatus = "CREATED";
      res.CreatedTimestamp = DateTime.Now.Ticks;

      // If Products has been reassigned to null through its public setter, this line throws before
      // any buffer is built.
      res.Buffers = new BufferInfo[orderDto.Products.Count];

      var index = 0;

      foreach (var curProduct in orderDto.Products)
      {
        res.Buffers[index] = new BufferInfo { Gtin = curProduct.gtin, AvailableCodes = -1, TotalCodes = curProduct.quantity, TotalPassed = -1 };
        index++;
      }

      return res;
    }

    /// <summary>
    /// Water variant. It reads the lowercase products property of OrderDtoWater; the status and -1
    /// placeholders are the same as in the other overloads.
    /// </summary>
    public static OrderSummaryInfo CreateOrderSummaryInfo(OrderDtoWater orderDto, string orderId)
    {
      var res = new OrderSummaryInfo();
      res.OrderId = orderId;
      res.OrderStatus = "CREATED";
      res.CreatedTimestamp = DateTime.Now.Ticks;

      res.Buffers = new BufferInfo[orderDto.products.Count];

      var index = 0;

      foreach (var curProduct in orderDto.products)
      {
        // The quantity becomes TotalCodes as given, so a zero or negative quantity is copied
        // without any check.
        res.Buffers[index] = new BufferInfo { Gtin = curProduct.gtin, AvailableCodes = -1, TotalCodes = curProduct.quantity, TotalPassed = -1 };
        index++;
      }

      return res;
    }

    /// <summary>
    /// Lp variant. Its list holds OrderProductFashion items, which are mapped the same way as every
    /// other product type.
    /// </summary>
    public static OrderSummaryInfo CreateOrderSummaryInfo(OrderDtoLp orderDto, string orderId)
    {
      var res = new OrderSummaryInfo();
      res.OrderId = orderId;
      res.OrderStatus = "CREATED";
      res.CreatedTimestamp = DateTime.Now.Ticks;

      // Buffers keep the order of the Products list, so buffer i always describes product i.
      res.Buffers = new BufferInfo[orderDto.Products.Count];

      var index = 0;

      foreach (var curProduct in orderDto.Products)
      {
        res.Buffers[index] = new BufferInfo { Gtin = curProduct.gtin, AvailableCodes = -1, TotalCodes = curProduct.quantity, TotalPassed = -1 };
        index++;
      }

      return res;
    }

    /// <summary>
    /// Perfum variant, with an identical mapping. The status literal and the timestamp are set
    /// before the products are read, so a failure in the loop discards the whole object.
    /// </summary>
    public static OrderSummaryInfo CreateOrderSummaryInfo(OrderDtoPerfum orderDto, string orderId)
    {
      var res = new OrderSummaryInfo();
      res.OrderId = orderId;
      res.OrderStatus = "CREATED";
      res.CreatedTimestamp = DateTime.Now.Ticks;

      res.Buffers = new BufferInfo[orderDto.Products.Count];

      var index = 0;

      foreach (var curProduct in orderDto.Products)
      {
        res.Buffers[index] = new BufferInfo { Gtin = curProduct.gtin, AvailableCodes = -1, TotalCodes = curProduct.quantity, TotalPassed = -1 };
        index++;
      }

      return res;
    }

    /// <summary>
    /// Beer variant: one buffer per OrderProductBeer, keyed by its gtin.
    /// </summary>
    public static OrderSummaryInfo CreateOrderSummaryInfo(OrderDtoBeer orderDto, string orderId)
    {
      var res = new OrderSummaryInfo();
      res.OrderId = orderId;
      res.OrderStatus = "CREATED";
      res.CreatedTimestamp = DateTime.Now.Ticks;

      res.Buffers = new BufferInfo[orderDto.Products.Count];

      var index = 0;

      foreach (var curProduct in orderDto.Products)
      {
        // Only gtin, quantity and the two -1 markers are set. Fields such as serialNumbers on the
        // product are not copied into the summary.
        res.Buffers[index] = new BufferInfo { Gtin = curProduct.gtin, AvailableCodes = -1, TotalCodes = curProduct.quantity, TotalPassed = -1 };
        index++;
      }

      return res;
    }

    /// <summary>
    /// Bio variant, with the same steps as the other overloads and reading Products.
    /// </summary>
    public static OrderSummaryInfo CreateOrderSummaryInfo(OrderDtoBio orderDto, string orderId)
    {
      var res = new OrderSummaryInfo();
      res.OrderId = orderId;
      res.OrderStatus = "CREATED";
      res.CreatedTimestamp = DateTime.Now.Ticks;

      res.Buffers = new BufferInfo[orderDto.Products.Count];

      var index = 0;

      foreach (var curProduct in orderDto.Products)
      {
        res.Buffers[index] = new BufferInfo { Gtin = curProduct.gtin, AvailableCodes = -1, TotalCodes = curProduct.quantity, TotalPassed = -1 };
        index++;
      }

      return res;
    }

    /// <summary>
    /// Wheelchairs variant. The id is stored as passed, so a null or empty orderId carries through
    /// unchanged.
    /// </summary>
    public static OrderSummaryInfo CreateOrderSummaryInfo(OrderDtoWheelchairs orderDto, string orderId)
    {
      var res = new OrderSummaryInfo();
      res.OrderId = orderId;
      res.OrderStatus = "CREATED";
      res.CreatedTimestamp = DateTime.Now.Ticks;

      res.Buffers = new BufferInfo[orderDto.Products.Count];

      var index = 0;

      foreach (var curProduct in orderDto.Products)
      {
        res.Buffers[index] = new BufferInfo { Gtin = curProduct.gtin, AvailableCodes = -1, TotalCodes = curProduct.quantity, TotalPassed = -1 };
        index++;
      }

      return res;
    }

    /// <summary>
    /// Antiseptic variant. Nothing in this class changes OrderStatus after it is set here, so
    /// updates must come from a later JSON read or from the caller.
    /// </summary>
    public static OrderSummaryInfo CreateOrderSummaryInfo(OrderDtoAntiseptic orderDto, string orderId)
    {
      var res = new OrderSummaryInfo();
      res.OrderId = orderId;
      res.OrderStatus = "CREATED";
      res.CreatedTimestamp = DateTime.Now.Ticks;

      res.Buffers = new BufferInfo[orderDto.Products.Count];

      var index = 0;

      foreach (var curProduct in orderDto.Products)
      {
        // Every overload builds buffers with the same initializer, so a change to the placeholder
        // values has to be repeated in all ten.
        res.Buffers[index] = new BufferInfo { Gtin = curProduct.gtin, AvailableCodes = -1, TotalCodes = curProduct.quantity, TotalPassed = -1 };
        index++;
      }

      return res;
    }

  }
}
